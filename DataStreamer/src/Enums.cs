/*
 * Shared enums: a query-or-response kind, and whether a connection listens or connects.
 */
namespace DataStreamer
{
    public enum SendType
    {
        Query = 0,
        Responce = 1,
    }

    public enum SocketMode
    {
        Server = 0,
        Client = 1,
    }
}
