namespace RenveDex.Helpers
{
    /// <summary>
    /// Dialog service handed out by EvmevoDialog.Instance and replaced by a mock in tests.
    /// </summary>
    public interface IEvmevoDialog
    {
    }
}
