// Stand-in for the script host's cameras, over the simulated world of ScriptDomain: script
// cameras, the director that shows the active one, and the gameplay and cinematic cameras that
// the host sets.
using System.Linq;
using GTA.Math;

namespace GTA
{
    public sealed class Camera : PoolObject
    {
        internal Entity attachedTo;
        internal Vector3 offset;
        internal Vector3 position;
        internal object target;

        private Camera()
        {
        }

        /// <summary>
        /// The offset is added along world axes, ignoring the entity's heading, whereas the game
        /// applies an attach offset along the entity's own axes.
        /// </summary>
        public Vector3 Position => attachedTo != null ? attachedTo.Position + offset : position;

        public float FieldOfView { get; set; }

        public bool IsActive { get; set; }

        /// <summary>
        /// The name, rotation and rotation order are ignored here.
        /// </summary>
        public static Camera Create(string name, Vector3 position, Vector3 rotation, float fieldOfView, bool active, EulerRotationOrder rotationOrder)
        {
            var camera = new Camera { position = position, FieldOfView = fieldOfView, IsActive = active };
            ScriptDomain.Write(camera + " created, field of view " + fieldOfView);
            return camera;
        }

        public void AttachTo(Entity entity, Vector3 offset)
        {
            attachedTo = entity;
            this.offset = offset;
            ScriptDomain.Write(this + " attached to " + entity + " at offset " + offset);
        }

        public void PointAt(Entity entity) => Point(entity);

        public void PointAt(Vector3 position) => Point(position);

        public void StopPointing() => Point(null);

        public override string ToString() => "camera#" + Handle;

        private void Point(object at)
        {
            target = at;
            ScriptDomain.Write(this + (at == null ? " stops pointing" : " points at " + at));
        }
    }

    public static class ScriptCameraDirector
    {
        /// <summary>
        /// The active script camera while script rendering is on, else null.
        /// </summary>
        public static Camera RenderingCam => ScriptDomain.renderingScriptCamera
            ? ScriptDomain.objects.OfType<Camera>().FirstOrDefault(c => c.Exists() && c.IsActive)
            : null;

        public static void StartRendering()
        {
            ScriptDomain.renderingScriptCamera = true;
            ScriptDomain.Write("script camera rendering: " + (RenderingCam?.ToString() ?? "none"));
        }

        public static void StopRendering()
        {
            ScriptDomain.renderingScriptCamera = false;
            ScriptDomain.Write("script camera rendering stopped");
        }
    }

    public static class CinematicCameraDirector
    {
        public static bool IsRendering => ScriptDomain.CinematicCamera && ScriptCameraDirector.RenderingCam == null;
    }

    public static class GameplayCamera
    {
        public static bool IsRendering => !ScriptDomain.CinematicCamera && ScriptCameraDirector.RenderingCam == null;

        public static CamViewMode FollowPedCamViewMode { get; set; }

        /// <summary>
        /// Does nothing here; in the game this turns the gameplay camera's pitch.
        /// </summary>
        public static void SetRelativePitch(float pitch, float scale)
        {
        }
    }
}
