/*
 * Delegate that maps an item of type T to an int index.
 */
namespace MelviRix.WPF.Controls.Monitor
{
    public delegate int GetIndex<T>(T item);
}
