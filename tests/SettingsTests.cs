using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xunit;

// Compares AppConfig.Current field by field, so it runs where no other test changes the settings meanwhile.
[Collection("service")]
public class SettingsTests
{
    [Fact]
    public void SettingsSurviveThePipeAndTheDiskAndCopiesLeaveTheDiskAlone()
    {
        AppConfig settings = AppConfig.Current;
        settings.AccountName = "account " + Guid.NewGuid();
        settings.TimeoutEnabled.BoolValue = true;
        settings.TimeoutValue.LongValue = 12345678901234;
        settings.ProxyHost.Value = "proxy <&> \"host\"";
        settings.WriteToDisk();

        // the pipe: a copy read from the XML equals the settings field for field
        AppConfig copy = AppConfig.FromXml(settings.Serialize());
        foreach (FieldInfo field in typeof(AppConfig).GetFields())
        {
            Assert.Equal(((SettingNode)field.GetValue(settings)).Value, ((SettingNode)field.GetValue(copy)).Value);
        }

        // a collected copy writes nothing; a new process (here a new application domain) reads the file
        ChangeACopy(settings);
        GC.Collect();
        GC.WaitForPendingFinalizers();
        AppDomain domain = AppDomain.CreateDomain("settings reader", null, AppDomain.CurrentDomain.SetupInformation);
        domain.DoCallBack(ReadSettings);
        Assert.Equal(settings.AccountName, domain.GetData("AccountName"));
        Assert.Equal(12345678901234, domain.GetData("TimeoutValue"));

        // a process that read the settings and changed nothing leaves a later save alone when it ends
        settings.AccountName = "saved while another process ran";
        settings.WriteToDisk();
        AppDomain.Unload(domain);
        domain = AppDomain.CreateDomain("settings reader", null, AppDomain.CurrentDomain.SetupInformation);
        domain.DoCallBack(ReadSettings);
        Assert.Equal(settings.AccountName, domain.GetData("AccountName"));
        AppDomain.Unload(domain);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void ChangeACopy(AppConfig settings)
    {
        AppConfig.FromXml(settings.Serialize()).AccountName = "changed in a copy";
    }

    private static void ReadSettings()
    {
        AppDomain.CurrentDomain.SetData("AccountName", AppConfig.Current.AccountName);
        AppDomain.CurrentDomain.SetData("TimeoutValue", AppConfig.Current.TimeoutValue.LongValue);
    }
}
