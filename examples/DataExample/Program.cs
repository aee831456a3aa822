/*
 * Prints each version of a three-version product with its live flag and enable label, then picks
 * the live, runnable version that is enabled for all clients. It shows how that version's command
 * line splits into executable, working directory and arguments. Last, it checks an installed
 * driver version against the rules read from the product.
 */
using System;
using Zenlefen.Patcher.Data;

// Usage: mono DataExample.exe [installed driver version]
// Builds a product with a few versions, picks the live runnable one and checks a driver rule.
public static class DataExample
{
    /// <summary>
    /// Every version shares one command line, and the {bin64} token in it becomes the launch's
    /// working directory rather than an argument.
    /// </summary>
    static VersionInfo Version(ulong number, bool live, VersionInfo.ENABLE_MODE mode)
    {
        return new VersionInfo
        {
            ProductID = 12, VersionNumber = number, IsLive = live, EnableMode = mode,
            Status = VersionInfo.STATUS.EXECUTABLE, CommandLine = "game.exe -windowed {bin64}"
        };
    }

    public static void Main(string[] args)
    {
        Product product = new Product { ProductID = 12, Name = "Example Game", OptionalCommandLine = "-fps=60" };
        product.AddVersion(Version(1000247800000, true, VersionInfo.ENABLE_MODE.ALL_CLIENTS));
        product.AddVersion(Version(1000247800001, true, VersionInfo.ENABLE_MODE.TEST_CLIENTS));
        product.AddVersion(Version(1000247900000, false, VersionInfo.ENABLE_MODE.ALL_CLIENTS));
        foreach (VersionInfo v in product.Versions)
        {
            // GetArgumentsForCommandLine reads the product's OptionalCommandLine through this
            // link, so the link is set on every version before it is used.
            v.Product = product;
            Console.WriteLine("version " + v.VersionString + " live=" + v.IsLive + " " + v.ShortEnableString());
        }

        // 1000247800001 is live but enabled only for test clients, and 1000247900000 is not live,
        // so NON_TEST_ENABLED and LIVE leave 1000247800000 as the pick.
        VersionInfo live = product.GetVersion(VERSIONTYPE.LIVE | VERSIONTYPE.RUNNABLE | VERSIONTYPE.NON_TEST_ENABLED);
        Console.WriteLine("live runnable for all clients: " + live.VersionString);
        Console.WriteLine("executable: " + live.ExecutableName + ", working dir: " + live.RelativeWorkingDirectory);
        Console.WriteLine("arguments:" + live.GetArgumentsForCommandLine("ENG"));

        // Driver rules are read from TwitterURL as caret-separated fields. The default installed
        // version 23.4.9 is below the GreaterOrEqual limit 23.5.2, so the rule fails when no
        // argument is given.
        product.TwitterURL = "GPU^Video driver^GreaterOrEqual^driver.dll^23.5.2^http://example.test/drivers";
        string installed = args.Length > 0 ? args[0] : "23.4.9";
        foreach (DriverEnforce rule in product.DriverRules)
            Console.WriteLine("driver " + installed + (rule.MeetsRule(installed) ? " meets the rule" : " fails: " + rule.ErrorString));
    }
}
