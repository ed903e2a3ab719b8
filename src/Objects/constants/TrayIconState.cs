/*
 * States that pick the tray icon image in setTryIcon.
 */
namespace DalriBex.Objects.constants {
    enum TrayIconState {

        Idle,
        Working,
        Error
    }
}
