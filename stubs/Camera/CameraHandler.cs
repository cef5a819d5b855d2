// Stand-in (stubs/Camera): one kind of request the camera answers. Every non-abstract subclass in this program is
// found by CameraServer and asked, in turn, whether it accepts a request.
namespace Camera
{
    public abstract class CameraHandler
    {
        public abstract bool Accepts(CameraRequest request);

        /// <summary>
        /// Answers the request; the connection closes when this returns, so a handler that keeps talking loops here.
        /// </summary>
        public abstract void Answer(CameraRequest request);
    }
}
