/*
 * Declares the handler signature that receives the sender and a TabPageChangeEventArgs.
 */
namespace Valnelix.UI.Controls
{
    public delegate void SelectedTabPageChangeEventHandler(object sender, TabPageChangeEventArgs e);//选择页发生改变之后触发的事件
}
