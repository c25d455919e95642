using Xunit;

public class HostnameValidatorTests
{
    [Fact]
    public void AcceptsNamesAndRejectsAddressesAndBadEdges()
    {
        Assert.True(HostnameValidator.IsValidHostname("my-bucket.example_1"));
        Assert.False(HostnameValidator.IsValidHostname("10.0.0.1"));
        Assert.False(HostnameValidator.IsValidHostname("-bucket"));
        Assert.False(HostnameValidator.IsValidHostname("bucket-"));
        Assert.False(HostnameValidator.IsValidHostname("my..bucket"));
        Assert.False(HostnameValidator.IsValidHostname("ab"));
    }
}
