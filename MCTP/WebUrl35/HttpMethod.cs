/*
 * Request methods for HttpAgent; each name, upper-cased, becomes the HTTP verb.
 */
namespace WebUrl35
{
    public enum HttpMethod
    {
        Get,
        Post,
        Put,
        Delete,
    }
}
