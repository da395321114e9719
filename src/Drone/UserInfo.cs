namespace Drone
{
    /// <summary>
    /// User record. active and activeFlag are separate fields, and activeCode may be null or empty,
    /// so callers should test for both.
    /// </summary>
    public class UserInfo
{
        public int userId;

        /// <summary>
        /// 注册用户是否处于激活状态
        /// </summary>
        public bool active;

        /// <summary>
        /// 激活码(可能为null或空字符串)
        /// </summary>
        public string activeCode;

        /// <summary>
        /// 激活码过期时间
        /// </summary>
        public string activeCodeExpireTime;

        /// <summary>
        /// 登录类型（匿名:ANONYMOUS/邮箱:EMAIL/手机号:PHONE）
        /// </summary>
        public string authType;

        /// <summary>
        /// Active_flag激活标识
        /// </summary>
        public int activeFlag;

        /// <summary>
        /// 姓名
        /// </summary>
        public string name;

        /// <summary>
        /// 邮箱(可能为null)
        /// </summary>
        public string mail;

        /// <summary>
        /// 手机号(可能为null)
        /// </summary>
        public string phone;

        /// <summary>
        /// 区域(可能为null)
        /// </summary>
        public string region;
    }
}
