/*
 * Callback contract that reports an error through three untyped object arguments.
 */
namespace RenveDex.NativeInterfaces
{
    public interface IScriptingErrorHandler
    {
        void onError(object arg1, object arg2, object arg3);
    }
}
