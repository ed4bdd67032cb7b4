namespace Rallevex.EnterpriseServices.DataForm {

    /// <summary>
    /// 一个对象即可作为工厂也可同时作为 LiveInfo 的情况
    /// </summary>
    public interface IDFLiveInfoFactory {
        /// <summary>
        /// Builds the run-time information for one object.
        /// </summary>
        IDFLiveInfo Create(object obj);
    }
}
