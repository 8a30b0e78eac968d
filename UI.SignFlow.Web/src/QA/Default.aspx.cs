/*
 * Serves the form question-and-answer page; its only logic marks the QA category as the current
 * menu bar item, and it does so only on the first request, not on postbacks.
 */
#region 引用函式庫
using System;
using TM.Controller;
using TM.ServerControl;
using SignFlow.BusinessLayer.Module;
using NCDR.SignFlow.DataAccessLayer.TableModel;
using NCDR.SignFlow.DataAccessLayer.ColumnModel;
#endregion

namespace UI.SignFlow.Web.QA
{
    /// <summary>
    /// 此頁為表單提問回答功能
    /// </summary>
    public partial class Default : System.Web.UI.Page
    {

        protected void Page_PreInit(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                menubar.SetCurrentItem(Category.QA);
            }
        }

    }
}
