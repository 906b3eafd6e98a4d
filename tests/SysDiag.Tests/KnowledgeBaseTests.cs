using LanmeRix.Assistant;

namespace SysDiag.Tests;

public class KnowledgeBaseTests
{
    [Fact]
    public void TextWithHexCodeModuleAndDeviceProblemIsExplainedForEach()
    {
        var explanations = DiagnosticKnowledgeBase.ExplainText(
            "Exception code 0xC0000005, faulting module nvlddmkm.sys. Device Manager: This device cannot start. (Code 10)");

        Assert.Contains(explanations, e => e.Title == "0xC0000005 with nvlddmkm.sys" && e.PlainMeaning.Contains("STATUS_ACCESS_VIOLATION"));
        Assert.Contains(explanations, e => e.Title.StartsWith("Device Manager Device problem code 10") && e.PlainMeaning.Contains("CM_PROB_FAILED_START"));
        Assert.Contains(DiagnosticKnowledgeBase.ExplainText("The crash was in nvlddmkm.sys."), e => e.Title.StartsWith("nvlddmkm.sys"));
    }

    [Theory]
    [InlineData("0xc0000005 ntdll.dll")]
    [InlineData("0xe0434352 KERNELBASE.dll")]
    [InlineData("Kernel-Power event 41")]
    [InlineData("WHEA event 18")]
    public void AssistantHelpExamplesAreExplained(string example)
    {
        Assert.NotEmpty(DiagnosticKnowledgeBase.ExplainText(example));
    }

    [Fact]
    public void TextWithoutCodesGetsNoExplanation()
    {
        Assert.Empty(DiagnosticKnowledgeBase.ExplainText("The backup finished and the user signed out."));
    }

    [Fact]
    public void RepeatedCodeIsExplainedOnce()
    {
        var explanations = DiagnosticKnowledgeBase.ExplainText("Install failed 0x80240017. Retry failed again with 0x80240017.");

        Assert.Single(explanations, e => e.Title.Contains("0x80240017"));
    }

    [Fact]
    public void DeviceProblemCodeIsExplainedWithItsWindowsName()
    {
        var explanation = DiagnosticKnowledgeBase.ExplainDeviceProblemCode(43, "USB Mass Storage", "USB");

        Assert.StartsWith("Device problem code 43", explanation.Title);
        Assert.Contains("CM_PROB_FAILED_POST_START", explanation.PlainMeaning);
        Assert.Contains("USB Mass Storage", explanation.Correlations);
    }

    [Fact]
    public void CrashIsExplainedByBugCheckAndModule()
    {
        var explanation = DiagnosticKnowledgeBase.ExplainCrash(null, 0x116, "0x00000116", "VIDEO_TDR_FAILURE", "nvlddmkm.sys", "System", "");

        Assert.Equal("0x00000116 with nvlddmkm.sys", explanation.Title);
        Assert.Contains("VIDEO_TDR_FAILURE", explanation.PlainMeaning);
        Assert.Contains("NVIDIA", explanation.WhyItMatters);
    }

    [Theory]
    [InlineData("msiexec returned error 1722", "MSI error 1722")]
    [InlineData("RPC call to the server failed with Windows error 1722", "RPC server unavailable")]
    [InlineData("Windows Installer log: RPC error 1722", "Ambiguous MSI or Win32/RPC code")]
    [InlineData("Service start failed with Windows error 1053", "Windows error 1053: Service did not respond in time")]
    public void DecimalCodesAreReadInTheDomainTheTextNames(string text, string expectedTitle)
    {
        Assert.Contains(DiagnosticKnowledgeBase.ExplainText(text), e => e.Title.Contains(expectedTitle));
    }

    [Fact]
    public void Win32WrappedHResultIsExplainedByItsRawWin32Symbol()
    {
        var explanations = DiagnosticKnowledgeBase.ExplainText("Add-AppxPackage failed with 0x80073CF3");

        Assert.Contains(explanations, e => e.PlainMeaning.Contains("ERROR_INSTALL_RESOLVE_DEPENDENCY_FAILED") && e.PlainMeaning.Contains("HRESULT_FROM_WIN32"));
    }

    [Fact]
    public void EventSignatureKeepsItsCorrelationsAndNextChecks()
    {
        var explanation = DiagnosticKnowledgeBase.ExplainText("Kernel-Power Event ID 41 was logged at boot.").First(e => e.Title.StartsWith("Kernel-Power 41"));

        Assert.Contains("BugCheck 1001", explanation.Correlations);
        Assert.Contains("non-zero bug check code", explanation.NextChecks);
    }
}
