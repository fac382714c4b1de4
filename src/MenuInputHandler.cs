/// <summary>
/// Keeps one shared MenuControls, which Init or the first Instance read creates and enables.
/// Disable and Enable expect it to exist already.
/// </summary>
public class MenuInputHandler {
    static MenuControls instance;

    public static void Init() {
        if (instance == null) {
            instance = new MenuControls();
        }
        instance.Enable();
    }

    public static void Disable() {
        instance.Disable();
    }

    public static void Enable() {
        instance.Enable();
    }

    public static MenuControls Instance {
        get {
            if (instance == null) {
                Init();
            }
            return instance;
        }
    }
}
