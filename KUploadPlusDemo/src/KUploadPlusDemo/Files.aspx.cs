/*
 * Wires the page's Load event and Button1's server-side click to handlers in InitializeComponent;
 * both handlers are empty, so this code adds no work to a request or postback beyond what the page
 * and its controls do themselves.
 */
using System; 
using KFileUploadPlus;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
 
namespace KUploadPlusDemo
{
    public class Files : System.Web.UI.Page
    {
        protected System.Web.UI.WebControls.Button but;
        protected System.Web.UI.HtmlControls.HtmlInputButton Button1;
        protected System.Web.UI.WebControls.Xml Xml1;
        
        #region Web Form Designer generated code

        private void Page_Load(object sender, System.EventArgs e)
        {
            
       }
		
        protected override void OnInit(EventArgs e)
        {
            // InitializeComponent runs before base.OnInit, so the Load and ServerClick handlers
            // are attached before the page raises either event.
            InitializeComponent();
            base.OnInit(e);
        }
		
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {    
            Button1.ServerClick += new System.EventHandler(this.Button1_ServerClick);
            this.Load += new System.EventHandler(this.Page_Load); 
        }
        #endregion

        private void but_Click(object sender, EventArgs e)
        {}


        private void Button1_ServerClick(object sender, EventArgs e)
        {
            
        }

       
     
     }
}
