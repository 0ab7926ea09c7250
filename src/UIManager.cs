/*
 * Hit-tests the pointer against visible, enabled UI elements each frame and sends a click,
 * right-click or hover to each one under the pointer. It then lets every visible element process
 * input and update. The constructor binds named actions to the mouse, arrow keys and Enter, and
 * player one's gamepad. The Functions table maps handles to callbacks. The derived manager fills
 * that table with menu actions that change the game phase, switch UI sets in the ui.xml collection
 * and apply display options.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace TentacleUprising
{
    public class UIManager
    {
        public delegate void UIFunc(object o, EventArgs e);

        /// <summary>
        /// Handle.GetHandle returns the same instance for the same name, and Handle does not
        /// override equality. So a handle obtained again for the same string finds the same entry.
        /// </summary>
        public Dictionary<Handle, UIFunc> Functions
        {
            get { return m_functions; }
        }
        protected InputManager m_inputManager;
        protected List<UIElement> m_UIElements = new List<UIElement>();
        protected List<UIElement> m_UIElementsVisible = new List<UIElement>();
        /// <summary>
        /// These cached handles are the same instances the constructor binds below, because
        /// GetHandle reuses one object per name.
        /// </summary>
        protected Handle m_leftClick = Handle.GetHandle("LeftClick");
        protected Handle m_rightClick = Handle.GetHandle("RightClick");
        protected Dictionary<Handle, UIFunc> m_functions = new Dictionary<Handle, UIFunc>();

        public UIManager(InputManager inputManager)
        {
            m_inputManager = inputManager;

            // The check runs before any BindAction call, so a null input manager raises
            // InvalidOperationException rather than a NullReferenceException.
            if(m_inputManager == null)
                throw new InvalidOperationException("InputManager cannot be null.");

            m_inputManager.BindAction(Handle.GetHandle("LeftClick"), InputManager.MouseButton.Left);
            m_inputManager.BindAction(Handle.GetHandle("RightClick"), InputManager.MouseButton.Right);
            m_inputManager.BindAction(Handle.GetHandle("Up"), Keys.Up);
            m_inputManager.BindAction(Handle.GetHandle("Down"), Keys.Down);
            m_inputManager.BindAction(Handle.GetHandle("Left"), Keys.Left);
            m_inputManager.BindAction(Handle.GetHandle("Right"), Keys.Right);
            m_inputManager.BindAction(Handle.GetHandle("Confirm"), Keys.Enter);

            // The direction and confirm actions are bound a second time to player one's gamepad,
            // so either the keyboard or the stick triggers the same action.
            m_inputManager.BindAction(Handle.GetHandle("Up"), InputManager.GamePadButton.LeftStickUp, (int)PlayerIndex.One);
            m_inputManager.BindAction(Handle.GetHandle("Down"), InputManager.GamePadButton.LeftStickDown, (int)PlayerIndex.One);
            m_inputManager.BindAction(Handle.GetHandle("Left"), InputManager.GamePadButton.LeftStickLeft, (int)PlayerIndex.One);
            m_inputManager.BindAction(Handle.GetHandle("Right"), InputManager.GamePadButton.LeftStickRight, (int)PlayerIndex.One);
            m_inputManager.BindAction(Handle.GetHandle("Confirm"), InputManager.GamePadButton.A, (int)PlayerIndex.One);
        }

        public void AddUIElement(UIElement element)
        {
            if(element == null)
            {
                throw new ArgumentException("UIElement parameter cannot be null.");
            }
            // Duplicates are not rejected; an element added twice is hit-tested and updated twice
            // per frame.
            m_UIElements.Add(element);
        }

        public void Update(float elapsedTime)
        {
            if (m_inputManager == null)
            {
                throw new InvalidOperationException("InputManager cannot be null.");
            }

            // Clear previous visible list
            m_UIElementsVisible.Clear();
            // Visibility is captured before any handler runs. Visibility changes made by handlers
            // in this pass take effect on the next Update. Because the loop below walks this
            // separate list, ClearAll or AddUIElement called from a handler does not disturb it.
            foreach(UIElement element in m_UIElements)
            {
                if(element.Visible)
                {
                    m_UIElementsVisible.Add(element);
                }
            }

            for(int i = 0; i < m_UIElementsVisible.Count; i++)
            {
                UIElement element = m_UIElementsVisible[i];
                // Disabled elements skip hit testing but still receive ProcessInput and Update
                // below.
                if(element.Enabled)
                {
                    // Build bounding box
                    Vector2 maxPoint = new Vector2(element.Position.X + element.Size.X, element.Position.Y + element.Size.Y);
                    Vector2 curPos = m_inputManager.PointerPosition;
                    // All four edges are inclusive. An element at (10,20) of size (100,30) spans x
                    // 10 to 110 and y 20 to 50, so a pointer at (110,50) counts.
                    bool collides = curPos.X >= element.Position.X && curPos.X <= maxPoint.X && curPos.Y >= element.Position.Y && curPos.Y <= maxPoint.Y;
                    // At most one event fires per element per frame: a left tap wins over a right
                    // tap, and hover fires only when neither tap occurred.
                    if(collides && m_inputManager.GetActionState(m_leftClick) == InputManager.ActionState.Tap)
                    {
                        element.OnClicked(EventArgs.Empty);
                    }
                    else if (collides && m_inputManager.GetActionState(m_rightClick) == InputManager.ActionState.Tap)
                    {
                        element.OnRightClicked(EventArgs.Empty);
                    }
                    else if(collides)
                    {
                        element.OnHover(EventArgs.Empty);
                    }
                }

                // Runs for every visible element, whether or not it is enabled or under the
                // pointer.
                element.ProcessInput(m_inputManager);

                // Update 
                element.Update(elapsedTime);
            }
        }

        /// <summary>
        /// Only the element list is cleared. The visible list empties on the next Update, and the
        /// bindings and Functions stay.
        /// </summary>
        public void ClearAll()
        {
            m_UIElements.Clear();
        }
    }

    /// <summary>
    /// Registers the game's menu callbacks in Functions under fixed handle names.
    /// </summary>
    public class TentacleUprisingUIManager : UIManager
    {
        public TentacleUprisingUIManager(InputManager input)
            : base(input)
        {
            // Returns to gameplay by setting the phase, unpausing the executor and hiding the
            // pause menu set.
            UIFunc resumeFunc = delegate(object o, EventArgs e)
            {
                TentacleUprisingMain.Instance.GameState.Phase = GamePhase.Gameplay;
                TentacleUprisingMain.Instance.Executor.Paused = false;
                TentacleUprisingMain.Instance.ResourceManager.GetUICollection(Handle.GetHandle("Content/Config/ui.xml")).UISetMap[Handle.GetHandle("PauseMenu")].Visible = false;

            };

            UIFunc gameplayToTitleFunc = delegate(object o, EventArgs e)
            {
                // Return back to title screen
                TentacleUprisingMain.Instance.GameState.Phase = GamePhase.TitleScreen;
                // The phase is set first, then subsystems are reset, then the title screen is
                // initialised, and the pause menu is hidden last.
                TentacleUprisingMain.Instance.ResetSubsystems();

                // Initialize game state
                TentacleUprisingMain.Instance.InitializeTitleScreenPhase();
                TentacleUprisingMain.Instance.ResourceManager.GetUICollection(Handle.GetHandle("Content/Config/ui.xml")).UISetMap[Handle.GetHandle("PauseMenu")].Visible = false;
            };

            UIFunc exitGameFunc = delegate(object o, EventArgs e)
            {
                TentacleUprisingMain.Instance.Exit();
            };

            UIFunc startGameFunc = delegate(object o, EventArgs e)
            {
                // The phase is set to gameplay before gameplay initialisation runs.
                TentacleUprisingMain.Instance.GameState.Phase = GamePhase.Gameplay;
                TentacleUprisingMain.Instance.InitializeGameplayPhase();
            };

            UIFunc switchToOptionsFunc = delegate(object o, EventArgs e)
            {
                UICollection uiCollection = TentacleUprisingMain.Instance.ResourceManager.GetUICollection(Handle.GetHandle("Content/Config/ui.xml"));
                uiCollection.UISetMap[Handle.GetHandle("MainMenu")].Visible = false;
                uiCollection.UISetMap[Handle.GetHandle("OptionsMenu")].Visible = true;
            };

            UIFunc switchToMainFunc = delegate(object o, EventArgs e)
            {
                UICollection uiCollection = TentacleUprisingMain.Instance.ResourceManager.GetUICollection(Handle.GetHandle("Content/Config/ui.xml"));
                uiCollection.UISetMap[Handle.GetHandle("OptionsMenu")].Visible = false;
                uiCollection.UISetMap[Handle.GetHandle("MainMenu")].Visible = true;
            };

            UIFunc applyOptionsFunc = delegate(object o, EventArgs e)
            {
                UICollection uiCollection = TentacleUprisingMain.Instance.ResourceManager.GetUICollection(Handle.GetHandle("Content/Config/ui.xml"));
                UISet optionsUI = uiCollection.UISetMap[Handle.GetHandle("OptionsMenu")];
                // A null element returns early, before the switch at the end, so the options menu
                // stays visible.
                Menu optionsMenu = (Menu)optionsUI.GetElement("OptionsMenu");
                if (optionsMenu == null)
                    return;

                // Keys must match the choice captions exactly. Any other caption makes the indexer
                // throw KeyNotFoundException, which the catch below does not handle.
                Dictionary<string, DetailLevel> detailLevelConversion = new Dictionary<string, DetailLevel>();
                detailLevelConversion["Low"] = DetailLevel.Low;
                detailLevelConversion["Medium"] = DetailLevel.Medium;
                detailLevelConversion["High"] = DetailLevel.High;

                try
                {
                    int width = 0;
                    int height = 0;
                    // A caption "1280x720" gives width 1280 and height 720. Any other part count
                    // leaves both at 0, and those zeros are passed to SetDisplayMode. Non-numeric
                    // parts make Convert.ToInt32 throw FormatException, which is not caught here.
                    string resString = ((ChangerButton)optionsMenu.GetChild("ResolutionOption")).SelectedChoice.Caption;
                    string[] splitRes = resString.Split('x');
                    if (splitRes.Length == 2)
                    {
                        width = Convert.ToInt32(splitRes[0]);
                        height = Convert.ToInt32(splitRes[1]);
                    }

                    // Fullscreen is true only when the caption is exactly "On".
                    TentacleUprisingMain.Instance.Renderer.Options.Fullscreen = (((ChangerButton)optionsMenu.GetChild("FullscreenOption")).SelectedChoice.Caption == "On");
                    TentacleUprisingMain.Instance.Renderer.Options.ToonDetail = detailLevelConversion[((ChangerButton)optionsMenu.GetChild("ToonOption")).SelectedChoice.Caption];

                    // Run new settings
                    TentacleUprisingMain.Instance.Renderer.SetDisplayMode(width, height, TentacleUprisingMain.Instance.Renderer.Options.Fullscreen, true);
                }
                catch (NullReferenceException)
                {
                    // something on the UI went wrong
                }

                // Switch to main menu
                optionsUI.Visible = false;
                // Reached after a caught NullReferenceException as well, so the menu switches back
                // to the main menu even when only some settings were applied.
                uiCollection.UISetMap[Handle.GetHandle("MainMenu")].Visible = true;
            };
          
            // UI definitions refer to these callbacks by these names; a name must match exactly to
            // find its callback.
            Functions[Handle.GetHandle("Resume")] = resumeFunc;
            Functions[Handle.GetHandle("QuitGameplay")] = gameplayToTitleFunc;
            Functions[Handle.GetHandle("QuitGame")] = exitGameFunc;
            Functions[Handle.GetHandle("StartGame")] = startGameFunc;
            Functions[Handle.GetHandle("SwitchToOptionsMenu")] = switchToOptionsFunc;
            Functions[Handle.GetHandle("SwitchToMainMenu")] = switchToMainFunc;
            Functions[Handle.GetHandle("ApplyOptions")] = applyOptionsFunc;
        }
    }
}
