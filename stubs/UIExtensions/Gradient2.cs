// Stand-in for Unity UI Extensions' Gradient2 mesh effect: holds the gradient the game gives it (nothing is drawn).

namespace UnityEngine.UI.Extensions
{
    public class Gradient2 : MonoBehaviour
    {
        [SerializeField] private Gradient effectGradient = new Gradient();

        public Gradient EffectGradient
        {
            get => effectGradient;
            set => effectGradient = value;
        }
    }
}
