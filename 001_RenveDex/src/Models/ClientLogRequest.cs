namespace RenveDex.Models
{
    /// <summary>
    /// Has no fields of its own; it adds nothing to EvmevoModel.
    /// </summary>
    public class ClientLogRequest : EvmevoModel
    {
    }
}
