using RenveDex.ViewModels;
using RenveDex.Managers;
using RenveDex.Models.Repositories;
using Newtonsoft.Json.Serialization;


namespace RenveDex.Models
{
    /// <summary>
    /// No members of its own; all state comes from EvmevoModel.
    /// </summary>
    public class Messaging : EvmevoModel
    {

    }
}
