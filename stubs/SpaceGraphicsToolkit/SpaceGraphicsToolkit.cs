// Stand-in for Space Graphics Toolkit's planet components (landscape, sky, cloud, ocean): a renderer, so here
// plain state holders for the sizes the game sets.
using UnityEngine;

namespace SpaceGraphicsToolkit.Landscape
{
    public class SgtSphereLandscape : MonoBehaviour
    {
        [SerializeField] private float radius;

        public float Radius
        {
            get => radius;
            set => radius = value;
        }

        /// <summary>Rebuilds the mesh in SGT; nothing is drawn here.</summary>
        public void MarkForRebuild()
        {
        }
    }
}

namespace SpaceGraphicsToolkit.Sky
{
    public class SgtSky : MonoBehaviour
    {
        [SerializeField] private float height;
        [SerializeField] private float innerMeshRadius;

        public float Height
        {
            get => height;
            set => height = value;
        }

        public float InnerMeshRadius
        {
            get => innerMeshRadius;
            set => innerMeshRadius = value;
        }

        /// <summary>Regenerates the scattering lookup table in SGT; nothing is drawn here.</summary>
        public void MarkLutDirty()
        {
        }
    }
}

namespace SpaceGraphicsToolkit.Cloud
{
    public class SgtCloud : MonoBehaviour
    {
        [SerializeField] private float outerRadius;
        [SerializeField] private float innerRadius;

        public float OuterRadius
        {
            get => outerRadius;
            set => outerRadius = value;
        }

        public float InnerRadius
        {
            get => innerRadius;
            set => innerRadius = value;
        }
    }
}

namespace SpaceGraphicsToolkit.Ocean
{
    public class SgtOcean : MonoBehaviour
    {
        [SerializeField] private float radius;

        public float Radius
        {
            get => radius;
            set => radius = value;
        }
    }
}
