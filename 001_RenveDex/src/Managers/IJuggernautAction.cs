/*
 * Lets the sender Profile of a channel message be attached to the object built from it.
 */
using RenveDex.Models;
using RestSharp;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;


namespace RenveDex.Managers
{
    public interface IJuggernautAction
    {
        Profile From { get; set; }        
    } // end of IJuggernautAction
}
