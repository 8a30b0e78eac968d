/*
 * Highlights the menu tab for the current page by adding the class "current" to that tab's table
 * cell; the decide page calls it with Category.Decide on its first load.
 */
namespace UI.SignFlow.Web.ascx
{
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using System.Web.UI.HtmlControls;
    using TM.Controller;
    using global::SignFlow.BusinessLayer.Module;
    using SELMEREN.SignFlow.DataAccessLayer.ColumnModel;
    using SELMEREN.SignFlow.DataAccessLayer.TableModel;

    public class UCMenuBar : System.Web.UI.UserControl
    {
        protected HtmlTableCell td1;
        protected HtmlTableCell td2;
        protected HtmlTableCell td3;
        protected HtmlTableCell td5;
        protected HtmlTableCell td4;
        protected HtmlTableCell td6;
        protected HtmlTableCell td7;

        /// <summary>
        /// Each category maps to one cell by name, not by field order: Trace marks td4 and Decide
        /// marks td5. A category not listed here leaves every cell unmarked.
        /// </summary>
        public void SetCurrentItem(Category cate)
        {
            switch (cate)
            {
                case Category.Todo :
                    td1.Attributes.Add("class", "current");
                    break;

                case Category.ReadyTodo :
                    td2.Attributes.Add("class", "current");
                    break;

                case Category.Done :
                    td3.Attributes.Add("class", "current");
                    break;

                case Category.Trace :
                    td4.Attributes.Add("class", "current");
                    break;
                    
                case Category.Decide :
                    td5.Attributes.Add("class", "current");
                    break;

                case Category.SignHistoryPrint:
                    td6.Attributes.Add("class", "current");
                    break;
                case Category.QA:
                    td7.Attributes.Add("class", "current");
                    break;
            }
        }
    }
}
