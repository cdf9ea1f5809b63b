/*
 * Carries upload progress as a percentage plus byte counts for sending and receiving, on top of
 * the standard ProgressChangedEventArgs.
 */
namespace IonConfigTool
{
    public class UploadProgressChangedEventArgs : System.ComponentModel.ProgressChangedEventArgs
    {
        private long m_BytesReceived;
        private long m_TotalBytesToReceive;
        private long m_BytesSent;
        private long m_TotalBytesToSend;

        /// <summary>
        /// This overload leaves all four byte counts at zero.
        /// </summary>
        public UploadProgressChangedEventArgs(int progressPercentage, object userToken)
            : base(progressPercentage, userToken)
        {
        }

        /// <summary>
        /// Values are stored as given, with no check that the sent or received counts stay within
        /// their totals or that the percentage matches them.
        /// </summary>
        public UploadProgressChangedEventArgs(int progressPercentage, object userToken, long bytesSent, long totalBytesToSend, long bytesReceived, long totalBytesToReceive)
            : base(progressPercentage, userToken)
        {
            m_BytesReceived = bytesReceived;
            m_TotalBytesToReceive = totalBytesToReceive;
            m_BytesSent = bytesSent;
            m_TotalBytesToSend = totalBytesToSend;
        }

        public long BytesReceived
        {
            get { return m_BytesReceived; }
        }

        public long TotalBytesToReceive
        {
            get { return m_TotalBytesToReceive; }
        }

        public long BytesSent
        {
            get { return m_BytesSent; }
        }

        public long TotalBytesToSend
        {
            get { return m_TotalBytesToSend; }
        }
    }
}
