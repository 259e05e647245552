namespace HttpServer
{
    public interface IAPIDefinition
    {
        /// <summary>
        /// Uri to get a specific object by a browser
        /// </summary>
        string Uri { get; }

        /// <summary>
        /// This method is called when a new request has arrived.
        /// </summary>
        /// <param name="httpData">Request data.</param>
        /// <returns>Data to return.</returns>
        HttpResponseData CallApi(HttpRequestData httpData);
    }
}
