using System;
using System.Web.UI;
using TM.Controller;

namespace UI.SignFlow.Web
{
    /// <summary>
    /// Web UI 程式進入時，首要進入的程式頁面中的程式碼
    /// 採用預設程式位置設定，作為首要的啟始網頁
    /// Page_PreInit
    /// </summary>
    public partial class Default : BasePage
    {
        /// <summary>
        /// 網頁未初始化之前，前置處理事件
        /// 採用預設程式位置設定，作為首要的啟始網頁
        /// </summary>
        /// <param name="sender">觸發變數</param>
        /// <param name="e">事件變數</param>
        protected void Page_PreInit(object sender, EventArgs e)
        {
            WebParam wp = new WebParam();
            // MenuID is carried over only when present and non-empty.
            if (!String.IsNullOrEmpty(Request["MenuID"]))
            {
                wp.Add("MenuID", Request["MenuID"]);
            }

            string DefaultPageName = DefaultUnit; //中文名稱 - 程式主要進入點
            //假如無設定取得值時設定初始進入程式
            if (String.IsNullOrEmpty(DefaultPageName))
            {
                // Used only when DefaultUnit is empty.
                DefaultPageName = "Todo"; //以pageName 為第一進入點，此範例為轉移到『待辦事項查詢』
            }

            CtrlPage.Go(DefaultPageName, wp);
        }
    }
}
