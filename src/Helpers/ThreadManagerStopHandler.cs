/*
 * Callback taking a thread id and an exception, returning a bool.
 */
using System;

namespace IonConfigTool.Helpers
{
    public delegate bool ThreadManagerStopHandler(int threadId, Exception exception);
}
