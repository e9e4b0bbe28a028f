namespace EasyPayConnectLib
{
    /// <summary>
    /// The status of a batch or batch detail. A batch is created with 0; details also store 1 and 0
    /// for success and failure.
    /// </summary>
    public enum DataTransferStatus
    {
        Success = 1,
        Failed = 2
    }
}
