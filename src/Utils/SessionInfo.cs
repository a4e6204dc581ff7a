/*
 * Exposes one static, writable UserLogin field that every caller in the process shares.
 */
using ERPService.Entity;

namespace ERPService.Utils
{
    public static class SessionInfo
    {
        public static UserLogin user;
    }
}
