// Stand-in for PaperPlaneTools' IAlertPlatformAdapter: the platform's alert view for the rate box.
namespace PaperPlaneTools {
	public interface IAlertPlatformAdapter {
	}
}
