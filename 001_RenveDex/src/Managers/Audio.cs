/*
 * Sound cues accepted by IAudioManager.Play, from incoming call to ring-back.
 */
namespace RenveDex.Managers
{
    public enum Audio
    {
        IncomingCall,
        OutgoingCall,
        NewMessage,
        CallWaiting,
        RingBack
    }
}
