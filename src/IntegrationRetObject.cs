namespace Integration
{
    /// <summary>
    /// What every job returns: the code, a message, and the JSON the job read or made.
    /// </summary>
    public class IntegrationRetObject
    {
        public IntegrationReturnCode ReturnCode { get; set; }
        public string Message { get; set; }
        public string JsonDataTable { get; set; }
        public string JsonDataTableExtn { get; set; }

        public IntegrationRetObject(IntegrationReturnCode code, string message = "")
        {
            ReturnCode = code;
            Message = message;
        }
    }
}
