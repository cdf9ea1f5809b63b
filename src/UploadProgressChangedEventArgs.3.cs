namespace IonConfigTool
{
    public delegate void UploadProgressChangedEventHandler(object sender, UploadProgressChangedEventArgs e);
    /// <summary>
    /// Gets only the progress value, with no sender or event args.
    /// </summary>
    public delegate void OnUploadProgressChangedEventHandler(double progress);
}
