// Stand-in for Mouse (Input System package): the stand-in mouse; its controls hold what they were last given (InputState.Change); warping the cursor sets its position.
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class Mouse : InputDevice
    {
        private static Mouse s_Current;

        private Mouse() : base("Mouse")
        {
            position = Add<Vector2Control>("position");
            delta = Add<Vector2Control>("delta");
            scroll = Add<Vector2Control>("scroll");
            leftButton = Add<ButtonControl>("leftButton");
            rightButton = Add<ButtonControl>("rightButton");
            middleButton = Add<ButtonControl>("middleButton");
        }

        public static Mouse current => s_Current ??= new Mouse();

        public Vector2Control position { get; }
        public Vector2Control delta { get; }
        public Vector2Control scroll { get; }
        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
        public ButtonControl middleButton { get; }

        public void WarpCursorPosition(Vector2 position) => LowLevel.InputState.Change(this.position, position);
    }
}
