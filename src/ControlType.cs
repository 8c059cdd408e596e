/*
 * Names three kinds of game control: player, camera and frontend.
 */
namespace NewsHelicopter
{
    public enum ControlType
    {
        PlayerControl,
        CameraControl,
        FrontendControl,
    }
}
