/*
 * Holds a reference ID together with the ID of the context it belongs to.
 */
namespace RenveDex.Helpers
{
    public class FeedbackReference
    {
        public string ReferenceID { get; set; }
        public string ContextID { get; set; }    
    }
}
