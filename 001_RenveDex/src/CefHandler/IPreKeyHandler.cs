/*
 * Declares bool-returning handlers for key codes pressed with Ctrl, Shift or Alt combinations.
 */
namespace RenveDex.CefHandler
{
    public interface IPreKeyHandler
    {
        bool HandleCtrlShift(int keyCode);
        
        bool HandleCtrl(int keyCode);
        
        bool HandleCtrlAlt(int keyCode);

        bool HandleAlt(int keyCode);
    }
}
