namespace Valnelix.UI
{
    /// <summary>
    /// 此接口定义需要提供Tab顺序的元素
    /// </summary>
    public interface ITabOrder
    {
        /// <summary>
        /// 获取当前对象的tab顺序
        /// </summary>
        TabOrder GetTabOrder();
    }
}
