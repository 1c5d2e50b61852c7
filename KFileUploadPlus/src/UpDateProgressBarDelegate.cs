namespace KFileUploadPlus 
{

    #region UpDateProgressBarDelegate

    /// <summary>
    /// Represents the method that raises a File Upload Event.
    /// </summary>

    public delegate void UpDateProgressBarDelegate( string strFileName );
    #endregion
}
