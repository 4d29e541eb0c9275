namespace CALRIDEX.PRIVELIX.Application.Entity.Sys
{
   /// <summary>
   /// Login user record. The password is kept as plain text in a string property.
   /// </summary>
   public class User
    {
       /// <summary>
       /// 用户ID
       /// </summary>
       public string UserID { get; set; }

       /// <summary>
       /// 用户名
       /// </summary>
       public string UserName { get; set; }

       /// <summary>
       /// 姓名
       /// </summary>
       public string RealName { get; set; }

       /// <summary>
       /// 密码
       /// </summary>
       public string Password { get; set; }

       /// <summary>
       /// 企业id
       /// </summary>
       public string EnterpriseID { get; set; }

       /// <summary>
       /// 企业名称
       /// </summary>
       public string EnterpriseName { get; set; }

       /// <summary>
       /// 授权码
       /// </summary>
       public string AuthCode { get; set; }
    }
}
