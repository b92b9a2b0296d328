// Stand-in for the phone platform's interfaces that the app is handed; stubs/Phone implements them.
namespace Services;

public interface IPlatformInfo {
    double ScreenWidth { get; }
    double ScreenHeight { get; }
    double SafeAreaInsetsTop { get; }
    double SafeAreaInsetsBottom { get; }
}

public interface IAlertService {
    Task<bool> DisplayAlert(string title, string message, string accept, string cancel);
    Task DisplayAlert(string title, string message, string cancel);
}
