/*
 * Wraps one string result so a call can return it as an object.
 */
using System.Web;

namespace ERPService.ApiEntity
{
    public class ResponseData
    {
        public string result { get; set; }
    }
}
