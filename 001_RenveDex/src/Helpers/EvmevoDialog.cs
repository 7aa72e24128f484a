/*
 * Provides a lazily created, process-wide IEvmevoDialog instance. Tests can replace it with
 * SetMock and clear it with ResetMock, after which the next Instance access builds a fresh
 * EvmevoDialog.
 */
using System.Windows.Controls;
using RenveDex.Controls;
using RenveDex.ViewModels;

namespace RenveDex.Helpers
{
    public class EvmevoDialog : IEvmevoDialog
    {
        private static IEvmevoDialog _instance;
        private static object lockObj = new object();

        public static IEvmevoDialog Instance
        {
            get
            {
                // Double-checked locking: the outer check skips the lock once the instance is set,
                // and the inner one stops two threads that both saw null from each creating an
                // instance.
                if (_instance == null)
                {
                    lock (lockObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new EvmevoDialog();
                        }
                    }
                }
                return _instance;
            }
        }

        public static void SetMock(IEvmevoDialog mock)
        {
            _instance = mock;
        }

        public static void ResetMock()
        {
            _instance = null;
        }
    }
}
