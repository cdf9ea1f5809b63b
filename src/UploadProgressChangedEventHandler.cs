/*
 * Declares two progress callbacks: one takes a bare progress value, one takes a sender and event
 * args.
 */
namespace IonConfigTool
{
    public delegate void OnUploadProgressChangedEventHandler(double progress);
    public delegate void UploadProgressChangedEventHandler(object sender, UploadProgressChangedEventArgs e);
}
