/*
 * Session identity that LoginResponse stores and that outgoing messages copy.
 */
namespace SimServerApp.Operations
{
    [System.Serializable]
    public class SessionInfo
    {
        public int Id;
        public string RandomString;

    }
}
