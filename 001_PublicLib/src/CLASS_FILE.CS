using System.Net.Mail;
using System.Windows.Forms;

using System.Drawing.Imaging;
using System.Security.Cryptography;


namespace Public_Lib
{
    #region ItemList
    public class ItemList
    {        
        string sName;
        int iID;
        public ItemList()
        {
            iID = 0;
            sName = "";
        }
        public ItemList(string Name,int ID)
        {
            iID = ID;
            sName = Name;            
        }
        public string ItemName
        {
            get { return sName; }
            set {sName=value;}
        }
        public int ItemValue
        {
            get { return iID; }
            set { iID=value;}
        }
        public override string ToString()
        {
            return sName;
        }
    }

    #endregion

    #region ItemObject

    public class ItemObject
    {
        string sName;
        int iID;
        public ItemObject()
        {
            iID = 0;
            sName = "";
        }
        public ItemObject(int Id, string Name)
        {
            iID = Id;
            sName = Name;
        }
        public string ItemName
        {
            get { return sName; }
            set { sName = value; }
        }
        public int ItemId
        {
            get { return iID; }
            set { iID = value; }
        }
        public int ToId()
        {
            return iID;
        }
        public string ToName()
        {
            return sName;
        }
        public override string ToString()
        {
            return sName;
        }
    }

    #endregion
}
