using System;
using System.IO;
using DataAccess;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Each test runs in a new, empty working directory, with the PC database made there from the
    /// shipped schema as the program's start makes it.
    /// </summary>
    public abstract class WorkingDirectory : IDisposable
    {
        protected readonly string Dir = Path.Combine(Path.GetTempPath(), "eqtest-" + Guid.NewGuid().ToString("N"));
        protected static readonly string Schema = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Equipment_Manage.sql"));

        protected WorkingDirectory()
        {
            Directory.CreateDirectory(Path.Combine(Dir, "Data"));
            Environment.CurrentDirectory = Dir;
            Assert.True(new SqliteHandler().ExecuteNonQuery(Schema) >= 0);
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = Path.GetTempPath();
            Directory.Delete(Dir, true);
        }
    }
}
