using System.ComponentModel;

namespace IonConfigTool
{
    public class UploadProgressChangedEventArgs: ProgressChangedEventArgs
    {
        public UploadProgressChangedEventArgs(int progressPercentage, object userToken) : base(progressPercentage, userToken)
        {
        }

        /// <summary>
        /// The percentage and token go to the base class; with the shorter constructor, all four
        /// byte counts stay 0.
        /// </summary>
        public UploadProgressChangedEventArgs(int progressPercentage, object userToken, long bytesSent, long totalBytesToSend, long bytesReceived, long totalBytesToReceive) : base(progressPercentage, userToken)
        {
            BytesReceived = bytesReceived;
            TotalBytesToReceive = totalBytesToReceive;
            BytesSent = bytesSent;
            TotalBytesToSend = totalBytesToSend;
        }

        public long BytesReceived { get; }
        public long TotalBytesToReceive { get; }
        public long BytesSent { get; }
        public long TotalBytesToSend { get; }
    }
}
