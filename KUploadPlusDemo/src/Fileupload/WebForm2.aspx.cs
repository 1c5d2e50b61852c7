using System; 
using KFileUploadPlus;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace Fileupload
{
	/// <summary>
	/// Summary description for WebForm2.
	/// </summary>
	public class WebForm2 : System.Web.UI.Page
	{
		/// <summary>
		/// Page_Load fills these labels and literals with the progress that ProgressBar reports
		/// for the upload of the guid in the query string.
		/// </summary>
		protected System.Web.UI.WebControls.Label lblPerCentage;
		protected System.Web.UI.WebControls.Literal littotallen;
		protected System.Web.UI.WebControls.Literal litcontent;
		protected System.Web.UI.WebControls.Literal litTrasRate;
		protected System.Web.UI.WebControls.Literal litTimeRequired;
		protected System.Web.UI.WebControls.Literal litTimeLeft;
		protected System.Web.UI.WebControls.Literal litTransferRate;
		protected System.Web.UI.WebControls.Literal litMinite;
		protected System.Web.UI.WebControls.Literal litSeconds;
		protected System.Web.UI.WebControls.Literal litInformation;
		protected System.Web.UI.WebControls.Literal litCurFileName;
		protected System.Web.UI.WebControls.Literal litStartTime;
	
		#region Web Form Designer generated code
		private void Page_Load(object sender, System.EventArgs e)
		{
			ProgressBar progressBar = new ProgressBar(Request.QueryString["guid"]);
			lblPerCentage.Text = progressBar.Progress().ToString();
			littotallen.Text = progressBar.TotalBytes().ToString();
			litcontent.Text = progressBar.UploadedBytes().ToString();
			litTrasRate.Text = ((int)progressBar.TransferRate()).ToString();
			litTransferRate.Text = litTrasRate.Text;
			litTimeRequired.Text = progressBar.TotalTimeRequired().ToString();
			int timeLeft = progressBar.TimeLeft();
			litTimeLeft.Text = timeLeft.ToString();
			litMinite.Text = (timeLeft / 60).ToString();
			litSeconds.Text = (timeLeft % 60).ToString();
			litInformation.Text = progressBar.GetInfo();
			litCurFileName.Text = HttpUtility.HtmlEncode(progressBar.CurrentFileName());
			litStartTime.Text = progressBar.StartTime();
		}
	
		/// <summary>
		/// InitializeComponent attaches Page_Load, and calling it before base.OnInit keeps that
		/// handler in place before Load fires.
		/// </summary>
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
