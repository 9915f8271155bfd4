namespace MPCommon.Messages
{
    // The kind of a race server packet, written before its body (MessageTypeSerializer, as a short).
    public enum MessageType : short
    {
        ConnectRequest = 1,         // ConnectRequestMessage, in the connection request
        ConnectRefused = 2,         // ConnectRefusedMessage, in the rejection of a connection
        RidersInfo = 3,             // RidersInfoMessage
        RidersInfoRequest = 4,      // RidersInfoRequestMessage
        RidersRuntimeData = 5,      // RidersRuntimeDataMessage
        SplitResults = 6,           // SplitResultsMessage
        SplitResultsRequest = 7,    // SplitResultsRequestMesage
        AdminRequest = 100,         // Admin.AdminMessageRequest
        AdminResponse = 101,        // Admin.AdminMessageResponse
    }
}
