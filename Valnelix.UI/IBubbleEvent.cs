using System.Windows.Forms;

namespace Valnelix.UI
{
    /// <summary>
    /// 提供用于Bubble事件转发的KeyDown,KeyUp,KeyPress等事件接口
    /// </summary>
    public interface IBubbleEvent
    {
        /// <summary>
        /// Bubble事件转发的KeyDown事件响应方法
        /// </summary>
        /// <param name="e">事件调用时所带的参数</param>
        void Bubble_KeyDown(KeyEventArgs e);
        /// <summary>
        /// Bubble事件转发的KeyUp事件响应方法
        /// </summary>
        /// <param name="e">事件调用时所带的参数</param>
        void Bubble_KeyUp(KeyEventArgs e);
        /// <summary>
        /// Bubble事件转发的KeyPress事件响应方法
        /// </summary>
        /// <param name="e">事件调用时所带的参数</param>
        void Bubble_KeyPress(KeyPressEventArgs e);
        /// <summary>
        /// 增加对转发的KeyDown事件的响应
        /// </summary>
        /// <param name="handler">事件响应方法句柄</param>
        void AddTopKeyDownHandler(KeyEventHandler handler);
        /// <summary>
        /// 增加对转发的KeyUp事件的响应
        /// </summary>
        /// <param name="handler">事件响应方法句柄</param>
        void AddTopKeyUpHandler(KeyEventHandler handler);
        /// <summary>
        /// 增加对转发的KeyPress事件的响应
        /// </summary>
        /// <param name="handler">事件响应方法句柄</param>
        void AddTopKeyPressHandler(KeyPressEventHandler handler);
    }

}
