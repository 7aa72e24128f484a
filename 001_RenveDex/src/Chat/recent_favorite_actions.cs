namespace RenveDex.Chat
{
    /// <summary>
    /// Passed as the native is_favorite flag, so unfavorite is 0 and favorite is 1.
    /// </summary>
    public enum recent_favorite_actions
    {
        unfavorite = 0,
        favorite = 1
    }
}
