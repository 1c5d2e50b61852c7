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
	public class BasicUploadCB : System.Web.UI.Page
	{

		protected System.Web.UI.HtmlControls.HtmlInputButton Button1;


		private void Page_Load(object sender, System.EventArgs e)
		{
			// Only a postback carries the posted file; the first GET just renders the form with
			// its file input.
			if(this.Page.IsPostBack)
			{
				// The control is built here from the current request rather than declared on the
				// page, so it holds this postback's upload data.
				KUploadFileControl uploadFile =  new KUploadFileControl();
				
				if(uploadFile.HasError())
				{				
					// Response.End stops the page here, so nothing below runs and no file is saved
					// after an error.
					Response.Write(uploadFile.Error);
					Response.End();
				}

				//hiding the original path of file.
				uploadFile.KRequest.FileCollection["File1"].SaveAs("./test/test.mp3",true);
				// The client-side file name is HTML-encoded before it is written back, so markup
				// in a posted name is shown as text.
				Response.Write("File " + HttpUtility.HtmlEncode(uploadFile.KRequest.FileCollection["File1"].FileName) + " Uploaded" );
				Response.End();
				
			}//if
			
							
		}
		#region Web Form Designer generated code
		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
