/*
 * Runs the upgrade screen for one armed object: the constructor builds an icon button for each
 * purchasable attachment descriptor and a box button for each of the object's mounts, showing the
 * icon of whatever is already attached. Each Update lets the UI read input; then UpdateSelection
 * turns a pushed upgrade button into the selected descriptor and shows its name, description and
 * price, and UpdateSelectedMount picks the target mount. Pushing Install calls DoUpgrades, which
 * charges credits for a HoverTank or crystals otherwise, attaches a new attachment to the selected
 * mount and refreshes the displays. Enter and Exit add and remove the sprites, strings and
 * buttons, and Pause and Resume reuse them.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;

using XNAEngine;
using XNAEngine.XNAObjects;
using XNAEngine.XNACameras;
using XNADemo;

namespace StateManager {
  public class UpgradeState : IXNAGameState {

    /// <summary>
    /// The descriptor this button sells is stored in the button's Tag and read back in
    /// UpdateSelection.
    /// </summary>
    public class Upgrade {
      public UI.Button m_button;
    }

    /// <summary>
    /// Name is the key from the target's Mounts dictionary and is passed to Attach;
    /// m_buttonAttachment is null while the mount is empty.
    /// </summary>
    public class MountPoint {
      public UI.Button m_button;
      public UI.Button m_buttonAttachment;
      public string Name;
      public Point IconOffset;
    }

    /// <summary>
    /// Side of a mount box in pixels; attachment icons drawn over it are 44 pixels.
    /// </summary>
    const int MountSize = 64;

    XNASprite m_Background;
    XNASprite m_UnitBack;
    XNASprite m_spriteCursor;
    XNASprite m_spriteItem;

    XNAString m_xnastringName;
    XNAString m_xnastringDescription;
    XNAString m_xnastringPrice;
    XNAString m_xnastringFeedback;

    Microsoft.Xna.Framework.Audio.Cue m_cue = null;

    /// <summary>
    /// The object being upgraded; whether it is a HoverTank decides between credits and crystals
    /// everywhere below.
    /// </summary>
    protected GameLogic.ArmedObject m_objTargetObject = null;

    UI m_UI = new UI();

    UI.ButtonShaky m_buttonDone = new UI.ButtonShaky(
      new Rectangle(540, 476, 100, 50),
      new XNASprite("Resources/UI/ButtonDoneOn", Color.White, 0f),
      new XNASprite("Resources/UI/ButtonDone", PlayState.LogGreen, 0f),
      new XNASprite("Resources/UI/ButtonDoneOn", Color.White, 0f),
      4f
      );

    /// <summary>
    /// Its Tag doubles as a marker: null while the button is not in m_UI, set to m_UI once
    /// UpdateSelection has added it.
    /// </summary>
    UI.ButtonShaky m_buttonInstall = new UI.ButtonShaky(
      new Rectangle(443, 334, 100, 50),
      new XNASprite("Resources/UI/InstallBr", Color.White, 0f),
      new XNASprite("Resources/UI/Install", PlayState.LogGreen, 0f),
      new XNASprite("Resources/UI/InstallBr", Color.White, 0f),
      4f
      );

    List<Upgrade> m_Upgrades = new List<Upgrade>();
    List<MountPoint> m_MountPoints = new List<MountPoint>();

    /// <summary>
    /// Null until the first upgrade button is pushed; DoUpgrades installs nothing while it is null.
    /// </summary>
    protected GameLogic.Attachment.Descriptor m_Selected = null;
    /// <summary>
    /// Mount that receives the next install.
    /// </summary>
    protected MountPoint m_SelectedMount = null;

    public UpgradeState(GameLogic.ArmedObject obj) {
      m_objTargetObject = obj;

      m_spriteCursor = new XNASprite("Resources/Cursor");
      m_spriteCursor.LayerDepth = 0f;

      m_Background = new XNASprite("Resources/UI/UpgradeScreen");
      m_Background.SetColor(Color.White);

      Upgrade u;

      int side = 32;

      List<GameLogic.Attachment.Descriptor> descs = GameLogic.Attachment.GetDescriptors();
      foreach (GameLogic.Attachment.Descriptor d in descs) {
        // A descriptor is skipped only when its crystal price is NaN and the target is not a
        // HoverTank or the credit price is NaN as well; a HoverTank therefore also lists
        // crystal-priced items.
        if ((!(m_objTargetObject is GameLogic.HoverTank) || float.IsNaN(d.Cost)) && float.IsNaN(d.Crystals))
          continue;

        u = new Upgrade();
        u.m_button = new UI.Button(new Rectangle(0, 0, side, side),
                new XNASprite(d.Icon, Color.White, 0f),
                new XNASprite(d.Icon, Color.Gray, 0f),
                new XNASprite(d.Icon, Color.White, 0f));
        u.m_button.Tag = d;

        m_Upgrades.Add(u);
      }

      foreach (KeyValuePair<string, GameLogic.ArmedObject.Mount> pair in m_objTargetObject.Mounts) {
        GameLogic.ArmedObject.Mount mount = pair.Value;
        string name = pair.Key;

        MountPoint mp = new MountPoint();
        mp.m_button = new UI.Button(new Rectangle(0, 0, MountSize, MountSize),
                new XNASprite("Resources/UI/UpgradeBoxBr"),
                new XNASprite("Resources/UI/UpgradeBox"),
                new XNASprite("Resources/UI/UpgradeBoxBr"));
        mp.m_button.Momentary = true;

        mp.IconOffset = mount.IconOffset;
        mp.Name = name;

        if (mount.Attachment != null) {
          GameLogic.Attachment.Descriptor d = mount.Attachment.GetDescriptor();
          mp.m_buttonAttachment = new UI.Button(new Rectangle(0, 0, 44, 44),
            new XNASprite(d.Icon),
            new XNASprite(d.Icon),
            new XNASprite(d.Icon));
          m_UI.AddElement(mp.m_buttonAttachment);

          // The first mount in dictionary order that already holds an attachment becomes the
          // initial selection.
          if (m_SelectedMount == null)
            m_SelectedMount = mp;
        } else {
          mp.m_buttonAttachment = null;
        }

        m_MountPoints.Add(mp);
      }

      // Without any filled mount the first mount is selected, so the target needs at least one
      // mount.
      if (m_SelectedMount == null)
        m_SelectedMount = m_MountPoints[0];

      m_UnitBack = new XNASprite(m_objTargetObject.UpgradeBackdrop);
      m_UnitBack.SetRect(new Rectangle(127, 117, 256, 256));

      m_xnastringName = new XNAString("", "Resources/Fonts/ArialSmall", new Vector2(454, 392), 0f, Color.White);
      m_xnastringDescription = new XNAString("", "Resources/Fonts/ArialSmall", new Vector2(454, 412), 0f, Color.White);
      m_xnastringPrice = new XNAString("", "Resources/Fonts/ArialSmall", new Vector2(454, 432), 0f, Color.White);
      m_xnastringFeedback = new XNAString("", "Resources/Fonts/ArialSmall", new Vector2(454, 452), 0f, Color.White);

      m_spriteItem = null;
      // The Install button is left out of the UI until a first selection adds it.
      m_buttonInstall.Tag = null;
    }

    /// <summary>
    /// Perform upgrade on an object using a selected item
    /// </summary>
    protected void DoUpgrades() {
      bool bok = false;
      if (m_Selected != null) {
        if (m_objTargetObject is GameLogic.HoverTank) {
          // On a shortfall the balance is left unchanged and red feedback shown: 100 credits
          // against a cost of 150 only prints the message.
          if (PlayerData.Singleton.Credits >= m_Selected.Cost) {
            PlayerData.Singleton.Credits -= m_Selected.Cost;
            bok = true;
          }
          else {
            m_xnastringFeedback.SetString("Not enough credits for " + m_Selected.Name, StateManager.PlayState.LogRed);
          }
        }
        else {
          if (PlayerData.Singleton.Crystals >= m_Selected.Crystals) {
            PlayerData.Singleton.Crystals -= m_Selected.Crystals;
            bok = true;
          }
          else {
            m_xnastringFeedback.SetString("Not enough crystals for " + m_Selected.Name, StateManager.PlayState.LogRed);
          }
        }

        if (bok) {
          // The old icon button leaves the UI before its replacement is created.
          if (m_SelectedMount.m_buttonAttachment != null)
            m_UI.RemoveElement(m_SelectedMount.m_buttonAttachment);

          m_SelectedMount.m_buttonAttachment = new UI.Button(new Rectangle(0, 0, 44, 44),
            new XNASprite(m_Selected.Icon),
            new XNASprite(m_Selected.Icon),
            new XNASprite(m_Selected.Icon));
          m_UI.AddElement(m_SelectedMount.m_buttonAttachment);

          GameLogic.Attachment a = (GameLogic.Attachment)GameLogic.Attachment.CreateFromDescriptor(m_Selected);
          // Attached under the same key the mount had in the target's Mounts dictionary.
          m_objTargetObject.Attach(m_SelectedMount.Name, a);

          m_xnastringFeedback.SetString("Installed " + m_Selected.Name, Color.GreenYellow);

          // The forced refresh recomputes the price colour and the "You have" figure against the
          // reduced balance and plays the click again.
          UpdateSelection(true);
        }
      }

      // Runs whether or not an install happened, so a new attachment icon is positioned over its
      // mount.
      UpdateMountDisplays();
    }

    protected void UpdateSelection(bool bForce) {
      bool bnew = false;
      // 178 and 40 match the layout in Enter, so y is the pushed button's row: the third button
      // sits at 258 and moves Install to (668, 268).
      int y = 178;
      foreach (Upgrade u in m_Upgrades) {
        if (u.m_button.Pushed) {
          // Resetting Pushed makes each push count once.
          u.m_button.Pushed = false;
          bnew = true;
          m_Selected = (GameLogic.Attachment.Descriptor)u.m_button.Tag;

          m_buttonInstall.MoveTo(668, y + 10);
        }
        y += 40;
      }

      // bForce is true only in the call from DoUpgrades, where a descriptor is already selected.
      if ((m_Selected != null && bnew) || bForce) {
        m_cue = XNASound.Global.Play("ClickTwo");
        m_xnastringName.SetString(m_Selected.Name, Color.White);
        m_xnastringDescription.SetString(m_Selected.Description, Color.White);
        if (m_objTargetObject is GameLogic.HoverTank) {
          Color c;
          // Price text turns red when the balance is below the price.
          if (m_Selected.Cost > PlayerData.Singleton.Credits)
            c = PlayState.LogRed;
          else
            c = Color.Yellow;

          m_xnastringPrice.SetString("Install for " + m_Selected.Cost.ToString() + " Credits (You have " + PlayerData.Singleton.Credits + ")", c);
        } else {
          Color c;
          if (m_Selected.Crystals > PlayerData.Singleton.Crystals)
            c = PlayState.LogRed;
          else
            c = PlayState.LogGreen;

          m_xnastringPrice.SetString("Install for " + m_Selected.Crystals.ToString() + " Crystals (You have " + PlayerData.Singleton.Crystals + ")", c);
        }

        // The previous preview sprite is removed so only the current selection's icon shows.
        if (m_spriteItem != null)
          XNAGame.Global.Remove(m_spriteItem);

        m_spriteItem = new XNASprite(m_Selected.Icon);
        m_spriteItem.SetRect(new Rectangle(442, 345, 32, 32));
        XNAGame.Global.Add(m_spriteItem);

        // Adds Install only the first time, using the Tag marker to avoid adding it twice.
        if (m_buttonInstall.Tag == null) {
          m_UI.AddElement(m_buttonInstall);
          m_buttonInstall.Tag = m_UI;
        }
      }
    }

    protected void UpdateSelectedMount() {
      foreach (MountPoint mount in m_MountPoints) {
        // If several mount buttons are pushed in one update, the last in list order wins.
        if (mount.m_button.Pushed) {
          mount.m_button.Pushed = false;
          m_SelectedMount = mount;
        }
      }

      foreach (MountPoint mount in m_MountPoints) {
        // Every mount is cleared before the selected one is forced on, so exactly one stays
        // highlighted.
        mount.m_button.ForceOn = false;
      }

      if (m_SelectedMount != null)
        m_SelectedMount.m_button.ForceOn = true;
    }

    protected void UpdateMountDisplays() {
      foreach (MountPoint mount in m_MountPoints) {
        m_UI.AddElement(mount.m_button);
        // Box at (294, 219) plus the mount's offset, icon 10 pixels up and left: an offset of (20,
        // -30) puts the box at (314, 189) and the icon at (304, 179).
        mount.m_button.MoveTo(294 + mount.IconOffset.X, 219 + mount.IconOffset.Y);

        if (mount.m_buttonAttachment != null) {
          mount.m_buttonAttachment.MoveTo(284 + mount.IconOffset.X, 209 + mount.IconOffset.Y);
          m_UI.AddElement(mount.m_buttonAttachment);

        }
      }
    }

    public void Enter() {
      float cx = XNACameraManager.ActiveCamera.Viewport.Width / 2;
      float cy = XNACameraManager.ActiveCamera.Viewport.Height / 2;
      // Background covers the central 90% of the viewport; 640x480 gives (32, 24, 576, 432).
      float w = XNACameraManager.ActiveCamera.Viewport.Width * 0.9f;
      float h = XNACameraManager.ActiveCamera.Viewport.Height * 0.9f;
      m_Background.SetRect(new Microsoft.Xna.Framework.Rectangle((int)(cx - w / 2), (int)(cy - h / 2), (int)w, (int)h));
      XNAGame.Global.Add(m_Background);
      XNAGame.Global.Add(m_UnitBack);

      m_UI.AddElement(m_buttonDone);

      int y = 178;
      // Upgrade buttons form a column at x 560 from y 178, 40 apart, the same numbers
      // UpdateSelection uses to place Install.
      foreach (Upgrade u in m_Upgrades) {
        u.m_button.MoveTo(560, y);
        y += 40;
        m_UI.AddElement(u.m_button);
      }

      UpdateMountDisplays();

      XNAGame.Global.Add(m_xnastringName);
      XNAGame.Global.Add(m_xnastringDescription);
      XNAGame.Global.Add(m_xnastringPrice);
      XNAGame.Global.Add(m_xnastringFeedback);

      XNAGame.Global.Add(m_spriteCursor);
    }

    public void Update(GameTime gametime) {
      // Set every update, so the mouse stays free while this screen is active.
      XNAInput.RecenterMouse = false;
      m_UI.Update();
      // Selection runs after the UI update so the Pushed flags reflect this frame's input.
      UpdateSelection(false);
      UpdateSelectedMount();

      /// update cursor
      Point mouse = XNAGame.Global.Input.MousePosition;
      float fSize = 30;
      m_spriteCursor.SetRect(new Rectangle((int)(mouse.X - fSize / 2), (int)(mouse.Y - fSize / 2), (int)fSize, (int)fSize));

      if (XNAGame.Global.Input.KeyClicked(Keys.Escape) || m_buttonDone.Pushed) {
        XNAGame.Global.PopState();
      }

      if (m_buttonInstall.Pushed) {
        // Cleared before DoUpgrades so one push performs one install.
        m_buttonInstall.Pushed = false;
        DoUpgrades();
      }
    }

    public void Pause() {
      Exit();
    }

    public void Resume() {
      Enter();
    }

    public void Exit() {

      // Tag is cleared with the button, so the next selection after Resume adds it again.
      if (m_buttonInstall.Tag != null) {
        m_UI.RemoveElement(m_buttonInstall);
        m_buttonInstall.Tag = null;
      }
      // The preview sprite exists only once something has been selected.
      if (m_spriteItem != null)
        XNAGame.Global.Remove(m_spriteItem);

      XNAGame.Global.Remove(m_spriteCursor);
      XNAGame.Global.Remove(m_UnitBack);
      XNAGame.Global.Remove(m_Background);
      XNAGame.Global.Remove(m_xnastringName);
      XNAGame.Global.Remove(m_xnastringDescription);
      XNAGame.Global.Remove(m_xnastringPrice);
      XNAGame.Global.Remove(m_xnastringFeedback);

      m_UI.RemoveElement(m_buttonDone);
      foreach (Upgrade u in m_Upgrades)
      {
        m_UI.RemoveElement(u.m_button);
      }

      foreach (MountPoint mount in m_MountPoints) 
        m_UI.RemoveElement(mount.m_button);

      m_UI.Clear();
    }
  }
}
