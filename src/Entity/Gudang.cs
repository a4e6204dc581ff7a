/*
 * Holds one string code constant, GD_1.
 */
namespace ERPService.Entity
{
    public static class Gudang
    {
        public const string GD_1 = "C1";
    }
}
