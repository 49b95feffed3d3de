namespace ScanOrders
{
    /// <summary>
    /// Platform service (DependencyService) that hides the soft keyboard.
    /// </summary>
    public interface IKeyboardHelper
    {
        void HideKeyboard();
    }
}
