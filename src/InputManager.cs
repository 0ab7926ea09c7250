using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;


namespace TentacleUprising
{
    /// <summary>
    /// Class for handling keyboard and mouse input
    /// </summary>
    public class InputManager
    {
        /// <summary>
        /// Enumeration for the state of an action
        /// </summary>
        public enum ActionState
        {
            Tap  = 0,               // When an action has been pressed, but not held
            Hold = 1,               // When an action is being held down
            None = 2,               // When an action does is not being pressed
        }

        /// <summary>
        /// Enumeration for GamePad buttons
        /// </summary>
        #region GamePadSettings
        public enum GamePadButton
        {
            Up,                 // Up Dpad button
            Down,               // Down Dpad Button
            Left,               // Left Dpad Button
            Right,              // Right Dpad Button
            Back,
            Start,
            X,
            Y,
            A,
            B,
            LeftShoulder,
            RightShoulder,
            LeftTrigger,
            RightTrigger,
            LeftStick,
            RightStick,
            LeftStickUp,
            LeftStickDown,
            LeftStickLeft,
            LeftStickRight,
            RightStickUp,
            RightStickDown,
            RightStickLeft,
            RightStickRight,
            BigButton
        }
        #endregion 
        #region MouseButtonList
        /// <summary>
        /// Enumeration of mouse buttons
        /// </summary>
        public enum MouseButton
        {
            Left,           // Left mouse button
            Middle,         // Middle mouse button (Scroll wheel pressed)
            Right,          // Right mouse button
            Button1,        // Additional mouse button 1
            Button2,        // Additional mouse button 2
            MouseUp,        // Mouse movement up
            MouseDown,      // Mouse movement down
            MouseLeft,      // Mouse movement left
            MouseRight,     // Mouse movement right
        }
        #endregion
        /// <summary>
        /// State of all actions
        /// </summary>
        protected Dictionary<Handle, ActionState> m_actionStates = new Dictionary<Handle, ActionState>();
        /// <summary>
        /// Keyboard - Action map (each action can have 1 keyboard key for toggeling)
        /// </summary>
        protected Dictionary<Handle, Keys> m_actionKeyMap = new Dictionary<Handle, Keys>();
        /// <summary>
        /// Mouse - Action map (each action has 1 mouse button for toggeling)
        /// </summary>
        protected Dictionary<Handle, MouseButton> m_actionMouseMap = new Dictionary<Handle, MouseButton>();
        /// <summary>
        /// GamePad - Action map (each action has 1 controller # and button for toggling)
        /// </summary>
        protected Dictionary<Handle, GamePadButton>[] m_actionGamePadMap = new Dictionary<Handle, GamePadButton>[4];
        /// <summary>
        /// List of all actions that have been bound
        /// </summary>
        protected List<Handle> m_boundActions = new List<Handle>();
        /// <summary>
        /// X and Y position of pointing device (mouse, p1 right stick)
        /// </summary>
        protected Vector2 pointerPos = Vector2.Zero;
        /// <summary>
        /// X and Y pointer delta (how much the pointer has moved since last update)
        /// </summary>
        protected Vector2 pointerDelta = Vector2.Zero;
        /// <summary>
        /// Sensitivity of pointer
        /// </summary>
        protected float sensitivity = .07f;
        /// <summary>
        /// Movement along X axis (left -1 or right 1). Based on keys on keyboard or left stick of gamepad 1
        /// </summary>
        protected float moveX;
        /// <summary>
        /// Movement along Y axis (up -1 or down 1). Based on keys on keyboard or left stick on gamepad 1
        /// </summary>
        protected float moveY;
        /// <summary>
        /// Camera zoom value (out 1 or in -1). Based on keys on keyboard
        /// </summary>
        protected float zoom;
        /// <summary>
        /// Whether or not to center the mouse every frame
        /// </summary>
        protected bool centerMouse;

        #region InputManagerProperties
        /// <summary>
        /// Point where the mouse was last positioned (screen coordinates)
        /// </summary>
        public Vector2 PointerPosition
        {
            get { return pointerPos; }
        }
        /// <summary>
        /// How much the mouse has moved since the last update
        /// </summary>
        public Vector2 PointerDelta
        {
            get { return pointerDelta; }
        }

        /// <summary>
        /// Sensitivity to mouse movement
        /// </summary>
        public float Sensitivity
        {
            get { return sensitivity; }
            set { sensitivity = value; }
        }

        /// <summary>
        /// Returns whether or not GamePad #1 is connected
        /// </summary>
        public bool GamePad1Connected
        {
            get { return gamePadOld[0].IsConnected; }
        }
        /// <summary>
        /// Returns whether or not GamePad #2 is connected
        /// </summary>
        public bool GamePad2Connected
        {
            get { return gamePadOld[1].IsConnected; }
        }
        /// <summary>
        /// Returns whether or not GamePad #3 is connected
        /// </summary>
        public bool GamePad3Connected
        {
            get { return gamePadOld[2].IsConnected; }
        }
        /// <summary>
        /// Returns whether or not GamePad #4 is connected
        /// </summary>
        public bool GamePad4Connected
        {
            get { return gamePadOld[3].IsConnected; }
        }
        /// <summary>
        /// Tells whether or not to center the mouse each update
        /// </summary>
        public bool CenterMouse
        {
            get { return centerMouse; }
            set { centerMouse = value; }
        }
        /// <summary>
        /// Returns the movement along the x-axis, uses left stick of gamepad #1 and arrow keys of keyboard
        /// </summary>
        public float MoveX
        {
            get { return moveX; }
        }
        /// <summary>
        /// Returns the movement along the y-axis, uses left stick of gamepad #1 and arrow keys of keyboard
        /// </summary>
        public float MoveY
        {
            get { return moveY; }
        }
        /// <summary>
        /// Returns the zoom value, positive is zoomed in negative is zoomed out
        /// </summary>
        public float Zoom
        {
            get { return zoom; }
        }
        #endregion

        #region Gamepad prev and current state
        /// <summary>
        /// Snapshots from the previous Update; edge detection for Tap compares these with the
        /// current poll. The GamePadNConnected properties read these, so they report the state
        /// captured at the last update.
        /// </summary>
        private GamePadState[] gamePadOld = new GamePadState[4];
        private GamePadState[] gamePad = new GamePadState[4];
        #endregion

        private MouseState mouseOld;
        private KeyboardState keyboardOld;

        /// <summary>
        /// Seeds the "old" snapshots from live state so the first Update does not see a spurious
        /// release edge and report Tap for anything held at startup.
        /// </summary>
        public InputManager()
        {
            mouseOld = Mouse.GetState();
            keyboardOld = Keyboard.GetState();
            gamePadOld[0] = GamePad.GetState(PlayerIndex.One);
            gamePadOld[1] = GamePad.GetState(PlayerIndex.Two);
            gamePadOld[2] = GamePad.GetState(PlayerIndex.Three);
            gamePadOld[3] = GamePad.GetState(PlayerIndex.Four);

            // all dictionaries needed to be initialized for this approach
            for (int i = 0; i < 4; i++)
            {
                // Every per-pad map must exist before BindAction, UnbindAction or Update index
                // into the array, otherwise they would hit a null entry.
                m_actionGamePadMap[i] = new Dictionary<Handle, GamePadButton>();
            }
        }
        /// <summary>
        /// Binds an action to a keyboard key
        /// </summary>
        /// <param name="action">Action to bind</param>
        /// <param name="key">Key on keyboard to bind</param>
        public void BindAction(Handle action, Keys key)
        {
            // Rebinding replaces the single key for this action; an action keeps at most one key,
            // and m_boundActions is added to only once.
            if (m_actionKeyMap.ContainsKey(action))
            {
                m_actionKeyMap[action] = key;
            }
            else
            {
                m_actionKeyMap.Add(action, key);
                if (!m_boundActions.Contains(action))
                    m_boundActions.Add(action);
            }

        }

        /// <summary>
        /// Binds an action to a mouse button
        /// </summary>
        /// <param name="action">Action to bind</param>
        /// <param name="mouseBtn">Mouse button to bind to</param>
        public void BindAction(Handle action, MouseButton mouseBtn)
        {
            if (m_actionMouseMap.ContainsKey(action))
            {
                m_actionMouseMap[action] = mouseBtn;
            }
            else
            {
                m_actionMouseMap.Add(action, mouseBtn);
                if (!m_boundActions.Contains(action))
                    m_boundActions.Add(action);
            }
        }

        /// <summary>
        /// Binds an action to a game pad button
        /// </summary>
        /// <param name="action">Action to bind</param>
        /// <param name="gamePadBtn">GamePad button to bind</param>
        /// <param name="index">Zero-based index of the gamepad (0-3)</param>
        public void BindAction(Handle action, GamePadButton gamePadBtn, int index)
        {
            // Valid indices match the four polled pads, PlayerIndex.One to Four, stored at slots 0
            // to 3.
            if (index < 0 || index > 3)
                throw new ArgumentException("GamePad index must be between 0 and 3, inclusively");

            if (m_actionGamePadMap[index].ContainsKey(action))
            {
                m_actionGamePadMap[index][action] = gamePadBtn;
            }
            else
            {
                m_actionGamePadMap[index].Add(action, gamePadBtn);
                if (!m_boundActions.Contains(action))
                    m_boundActions.Add(action);
            }
        }

        /// <summary>
        /// Unbinds the passed action from all keyboard, mouse, and gamepad input
        /// </summary>
        /// <param name="action"></param>
        public void UnbindAction(Handle action)
        {
            // Dictionary.Remove and List.Remove do nothing when the action is absent, so unbinding
            // an unbound action is harmless.
            m_actionKeyMap.Remove(action);
            m_actionMouseMap.Remove(action);
            for (int i = 0; i < 4; i++)
            {
                m_actionGamePadMap[i].Remove(action);
            }
            // The action's last state goes too, so GetActionState reports None once it is unbound.
            m_actionStates.Remove(action);
            m_boundActions.Remove(action);
        }

        /// <summary>
        /// Gets the state of the passed action
        /// </summary>
        public ActionState GetActionState(Handle action)
        {
            // Actions never bound, or not yet processed by an Update, report None.
            ActionState result = ActionState.None;
            if (m_actionStates.ContainsKey(action))
            {
                result = m_actionStates[action];
            }
            return result;
        }

        /// <summary>
        /// Updates all inputs and action states
        /// </summary>
        public void Update(float elapsedTime)
        {
            MouseState mouse = Mouse.GetState();
            // Integer division: a 1280x720 display mode gives a centre of (640, 360).
            Vector2 screenCenter = new Vector2(TentacleUprisingMain.Instance.Renderer.Options.DisplayMode.Width / 2, TentacleUprisingMain.Instance.Renderer.Options.DisplayMode.Height / 2);
            // The mouse is re-centred before the polled state is used, so `mouse` still holds the
            // position from before re-centring and the offset from the centre is the movement for
            // this frame.
            if (CenterMouse)
                Mouse.SetPosition((int)screenCenter.X, (int)screenCenter.Y);

            gamePad[0] = GamePad.GetState(PlayerIndex.One);
            gamePad[1] = GamePad.GetState(PlayerIndex.Two);
            gamePad[2] = GamePad.GetState(PlayerIndex.Three);
            gamePad[3] = GamePad.GetState(PlayerIndex.Four);

            KeyboardState kb = Keyboard.GetState();

            if (gamePad[0].IsConnected)
            {
                // Pad 1's right stick takes over the pointer whenever it is connected; the mouse
                // position is then ignored. Full deflection moves 20 units per second of
                // elapsedTime.
                pointerPos.X += gamePad[0].ThumbSticks.Right.X * 20.0f * elapsedTime;
                pointerPos.Y -= gamePad[0].ThumbSticks.Right.Y * 20.0f * elapsedTime;
                // Unlike the mouse path, the stick delta is the raw deflection (range -1 to 1)
                // times Sensitivity, not a distance moved.
                pointerDelta = gamePad[0].ThumbSticks.Right * Sensitivity;//Mouse delta
            }
            else
            {
                pointerPos = new Vector2(mouse.X , mouse.Y );
                if (CenterMouse)
                    pointerDelta = new Vector2((screenCenter.X - mouse.X), (screenCenter.Y - mouse.Y)) * sensitivity;
                else
                    pointerDelta = new Vector2((mouseOld.X - mouse.X), (mouseOld.Y - mouse.Y)) * sensitivity;
                // X is flipped so that moving the mouse right gives a positive delta, while Y
                // stays positive when moving up. Example: the mouse moves from 400 to 410 in X
                // with sensitivity .07, giving (400-410)*.07 = -0.7, then +0.7.
                pointerDelta.X *= -1f;
            }
            #region MovementInput
            // Any nonzero stick deflection counts as full movement, so the value is always -1, 0
            // or 1 with no analog scaling and no dead zone here.
            moveX = 0;
            if (gamePad[0].IsConnected && gamePad[0].ThumbSticks.Left.X < 0)
                moveX = -1;
            else if (gamePad[0].IsConnected && gamePad[0].ThumbSticks.Left.X > 0)
                moveX = 1;

            moveY = 0;
            if (gamePad[0].IsConnected && gamePad[0].ThumbSticks.Left.Y < 0)
                moveY = -1;
            else if (gamePad[0].IsConnected && gamePad[0].ThumbSticks.Left.Y > 0)
                moveY = 1;
            // Keyboard is checked after the stick, so W/S and A/D override the gamepad. W wins
            // over S and A wins over D when both are held.
            if (kb.IsKeyDown(Keys.W))
                moveY = 1;
            else if (kb.IsKeyDown(Keys.S))
                moveY = -1;
            if (kb.IsKeyDown(Keys.A))
                moveX = -1;
            else if (kb.IsKeyDown(Keys.D))
                moveX = 1;
            #endregion
            zoom = 0;
            // Wheel and pad input are OR'd together; the right trigger or scrolling up gives +1,
            // and it takes priority over the left trigger or scrolling down.
            if ((gamePad[0].IsConnected && gamePad[0].Triggers.Right > 0) || mouse.ScrollWheelValue > mouseOld.ScrollWheelValue)
                zoom = 1;
            else if ((gamePad[0].IsConnected && gamePad[0].Triggers.Left > 0) || mouse.ScrollWheelValue < mouseOld.ScrollWheelValue)
                zoom = -1;
            // Any wheel change triples the step to ±3. If the wheel fires, zoom is nonzero, so the
            // multiply never just scales 0 when the wheel moves.
            if (mouse.ScrollWheelValue != mouseOld.ScrollWheelValue)
                zoom *= 3;

            #region ActionInputMap
            ActionState actionState;
            // Sources are checked in the fixed order keyboard, mouse, pads 0 to 3, and each one
            // that yields a result overwrites the earlier one. A later Tap can therefore replace
            // an earlier Hold, while an idle later source leaves the value untouched.
            foreach (Handle action in m_boundActions)
            {
                actionState = ActionState.None;

                // Check keyboard state
                if (m_actionKeyMap.ContainsKey(action))
                {
                    Keys key = m_actionKeyMap[action];
                    // Hold is reported from the first pressed frame; Tap fires once, on the frame
                    // of release, not on press.
                    if (kb.IsKeyDown(key))
                        actionState = ActionState.Hold;
                    else if (kb.IsKeyUp(key) && keyboardOld.IsKeyDown(key))
                        actionState = ActionState.Tap;
                }

                // Check mouse state
                if (m_actionMouseMap.ContainsKey(action))
                {
                    MouseButton mouseButton = m_actionMouseMap[action];
                    ButtonState mState = GetMouseButtonState(mouse, mouseButton);
                    // For the movement pseudo-buttons both calls read the current pointerDelta, so
                    // old and new agree and those bindings never produce Tap.
                    ButtonState mOldState = GetMouseButtonState(mouseOld, mouseButton);

                    if (mState == ButtonState.Pressed)
                        actionState = ActionState.Hold;
                    else if (mState == ButtonState.Released && mOldState == ButtonState.Pressed)
                        actionState = ActionState.Tap;
                }

                // Check gamepads
                for (int i = 0; i < 4; i++)
                {
                    // A disconnected pad contributes nothing, even if it was connected on the
                    // previous frame.
                    if (gamePad[i].IsConnected && m_actionGamePadMap[i].ContainsKey(action))
                    {
                        GamePadButton gamePadBtn = m_actionGamePadMap[i][action];
                        ButtonState gamePadState = GetGamePadButtonState(gamePad[i], gamePadBtn);
                        ButtonState gamePadOldState = GetGamePadButtonState(gamePadOld[i], gamePadBtn);

                        if (gamePadState == ButtonState.Pressed)
                            actionState = ActionState.Hold;
                        else if (gamePadState == ButtonState.Released && gamePadOldState == ButtonState.Pressed)
                            actionState = ActionState.Tap;
                    }
                }

                // Update the action state in the dictionary
                m_actionStates[action] = actionState;
            }
            #endregion
            // Update old state
            {
                // Must run after all comparisons above; moving it earlier would make old equal
                // current and Tap would never fire.
                for (int i = 0; i < 4; i++)
                    gamePadOld[i] = gamePad[i];
                mouseOld = mouse;
                keyboardOld = kb;
            }
        }
        /// <summary>
        /// Sets the mouse position to the passed point
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public void SetMousePosition(int x, int y)
        {
            Mouse.SetPosition(x, y);
        }

        /// <summary>
        /// Gets the state of a mouse button from a mouse state
        /// </summary>
        protected ButtonState GetMouseButtonState(MouseState mouse, MouseButton button)
        {
            // Falls back to Released for any value not listed.
            ButtonState state = ButtonState.Released;
            if (button == MouseButton.Left)
                state = mouse.LeftButton;
            else if (button == MouseButton.Middle)
                state = mouse.MiddleButton;
            else if (button == MouseButton.Right)
                state = mouse.RightButton;
            else if (button == MouseButton.Button1)
                state = mouse.XButton1;
            else if (button == MouseButton.Button2)
                state = mouse.XButton2;
            else if (button == MouseButton.MouseUp)
                state = (pointerDelta.Y > 0) ? ButtonState.Pressed : ButtonState.Released;
            else if (button == MouseButton.MouseDown)
                state = (pointerDelta.Y < 0) ? ButtonState.Pressed : ButtonState.Released;
            else if (button == MouseButton.MouseLeft)
                state = (pointerDelta.X < 0) ? ButtonState.Pressed : ButtonState.Released;
            else if (button == MouseButton.MouseRight)
                state = (pointerDelta.X > 0) ? ButtonState.Pressed : ButtonState.Released;
            return state;
        }

        /// <summary>
        /// Gets the state of a gamepad button from a gamepad state
        /// </summary>
        protected ButtonState GetGamePadButtonState(GamePadState gamePad, GamePadButton button)
        {
            // Triggers and stick directions are turned into digital states: any value above 0, or
            // any nonzero direction, counts as Pressed, with no threshold.
            ButtonState state = ButtonState.Released;
            #region EnumMap
            if (button == GamePadButton.Up)
                state = gamePad.DPad.Up;
            else if (button == GamePadButton.Down)
                state = gamePad.DPad.Down;
            else if (button == GamePadButton.Left)
                state = gamePad.DPad.Left;
            else if (button == GamePadButton.Right)
                state = gamePad.DPad.Right;
            else if (button == GamePadButton.Back)
                state = gamePad.Buttons.Back;
            else if (button == GamePadButton.Start)
                state = gamePad.Buttons.Start;
            else if (button == GamePadButton.X)
                state = gamePad.Buttons.X;
            else if (button == GamePadButton.Y)
                state = gamePad.Buttons.Y;
            else if (button == GamePadButton.A)
                state = gamePad.Buttons.A;
            else if (button == GamePadButton.B)
                state = gamePad.Buttons.B;
            else if (button == GamePadButton.LeftShoulder)
                state = gamePad.Buttons.LeftShoulder;
            else if (button == GamePadButton.RightShoulder)
                state = gamePad.Buttons.RightShoulder;
            else if (button == GamePadButton.LeftStick)
                state = gamePad.Buttons.LeftStick;
            else if (button == GamePadButton.RightStick)
                state = gamePad.Buttons.RightStick;
            else if (button == GamePadButton.BigButton)
                state = gamePad.Buttons.BigButton;
            else if (button == GamePadButton.LeftTrigger)
                state = (gamePad.Triggers.Left > 0) ? ButtonState.Pressed : ButtonState.Released;
            else if (button == GamePadButton.RightTrigger)
                state = (gamePad.Triggers.Right > 0) ? ButtonState.Pressed : ButtonState.Released;
            else if (button == GamePadButton.LeftStickUp)
                state = (gamePad.ThumbSticks.Left.Y > 0) ? ButtonState.Pressed : ButtonState.Released;
            else if (button == GamePadButton.LeftStickDown)
                state = (gamePad.ThumbSticks.Left.Y < 0) ? ButtonState.Pressed : ButtonState.Released;
            else if (button == GamePadButton.LeftStickLeft)
                state = (gamePad.ThumbSticks.Left.X < 0) ? ButtonState.Pressed : ButtonState.Released;
            else if (button == GamePadButton.LeftStickRight)
                state = (gamePad.ThumbSticks.Left.X > 0) ? ButtonState.Pressed : ButtonState.Released;
            else if (button == GamePadButton.RightStickUp)
                state = (gamePad.ThumbSticks.Right.Y > 0) ? ButtonState.Pressed : ButtonState.Released;
            else if (button == GamePadButton.RightStickDown)
                state = (gamePad.ThumbSticks.Right.Y < 0) ? ButtonState.Pressed : ButtonState.Released;
            else if (button == GamePadButton.RightStickLeft)
                state = (gamePad.ThumbSticks.Right.X < 0) ? ButtonState.Pressed : ButtonState.Released;
            else if (button == GamePadButton.RightStickRight)
                state = (gamePad.ThumbSticks.Right.X > 0) ? ButtonState.Pressed : ButtonState.Released;
            #endregion
            return state;
        }
    }
}
