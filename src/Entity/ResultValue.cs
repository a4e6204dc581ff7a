/*
 * Pairs a message string with a result of any type, so both can be returned together.
 */
namespace ERPService.Entity
{
    public class ResultValue
    {
        public string RetMsg { get; set; }
        public object RetVal { get; set; }
    }
}
