using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DalriBex.Logic;
using DalriBex.View;
using Microsoft.Win32;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DalriBex.Tests
{
    /// <summary>
    /// Der Client ist ein Singleton, das config.bin und seine Icons im Arbeitsordner sucht:
    /// alle Tests laufen nacheinander in einem temporaeren Arbeitsordner
    /// </summary>
    public class ClientFixture
    {
        public ClientFixture()
        {
            String Work = Path.Combine(Path.GetTempPath(), "dalribex-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Work);
            foreach (String Icon in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.ico"))
            {
                File.Copy(Icon, Path.Combine(Work, Path.GetFileName(Icon)));
            }
            Directory.SetCurrentDirectory(Work);
        }
    }

    /// <summary>
    /// Ordnet die Tests nach Namen, damit Job9 (Beenden) zuletzt laeuft
    /// </summary>
    public class ByName : ITestCaseOrderer
    {
        public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> TestCases) where T : ITestCase
        {
            return TestCases.OrderBy(Case => Case.TestMethod.Method.Name, StringComparer.Ordinal);
        }
    }

    [TestCaseOrderer("DalriBex.Tests.ByName", "DalriBex.Tests")]
    public class ClientTests : IClassFixture<ClientFixture>
    {
        private static frm_Config ConfigWindow()
        {
            return Application.OpenForms.OfType<frm_Config>().Single();
        }

        [Fact]
        public void Job1_FirstStart_OpensConfigAndRegistersAutoStart()
        {
            File.Delete("config.bin");
            ControlerMain.getInstance().start();

            Assert.True(ConfigWindow().Visible);
            using (RegistryKey Key = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run"))
            {
                Assert.Equal(Application.ExecutablePath, Key.GetValue("DalriBex"));
            }
        }
    }
}
