/*
 * A TextConversation fetched from the /recent_text_conversations resource, with no fields of its
 * own.
 */
using System.Windows;

using RenveDex.Models.Attributes;
using RenveDex.Models.Repositories;
using RenveDex.Models.Serialization;
using RenveDex.Views;
using RenveDex.Managers;


namespace RenveDex.Models
{
    [ResourceInfo("/recent_text_conversations")]
    public class RecentTextConversation : TextConversation
    { 
    }
}
