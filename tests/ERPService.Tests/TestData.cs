using System;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ERPService.Tests
{
    /// <summary>Unique codes, so that each test builds its own data in the shared test database.</summary>
    public static class TestData
    {
        public static string Code(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 10).ToUpper();
        }
    }
}
