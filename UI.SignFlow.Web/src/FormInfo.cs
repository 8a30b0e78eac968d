/*
 * Holds the values of one form-related record in plain properties: form, key, level and action
 * identifiers, a button text, a memo and a pass date. No logic runs here; each property only reads
 * or writes its own backing field.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace UI.SignFlow.Web
{
    /// <summary>
    /// A mutable holder with no constructor logic, so every string property reads null until it is
    /// set.
    /// </summary>
    public class FormInfo
    {
        private string _FormID;
        private string _FormPK;
        private string _LevelID;
        private string _ActID;
        private string _ActName;
        private string _DispBtnText;
        private string _Memo;
        /// <summary>
        /// DateTime is a value type, so an unset instance reads DateTime.MinValue rather than null.
        /// </summary>
        private DateTime _PassDate;

        public string FormID
        {
            set
            {
                _FormID = value;
            }
            get { return _FormID; }
        }

        public string FormPK
        {
            set
            {
                _FormPK = value;
            }
            get { return _FormPK; }
        }
        public string LevelID
        {
            set
            {
                _LevelID = value;
            }
            get { return _LevelID; }
        }
        public string ActID
        {
            set
            {
                _ActID = value;
            }
            get { return _ActID; }
        }
        public string ActName
        {
            set
            {
                _ActName = value;
            }
            get { return _ActName; }
        }
        public string DispBtnText
        {
            set
            {
                _DispBtnText = value;
            }
            get { return _DispBtnText; }
        }
        public string Memo
        {
            set
            {
                _Memo = value;
            }
            get { return _Memo; }
        }
        public DateTime PassDate
        {
            set
            {
                _PassDate = value;
            }
            get { return _PassDate; }
        }
    }
}
