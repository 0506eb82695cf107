/*
 * Builds the editor's tool window in code and reports choices through the three callbacks, which
 * must be set before the user touches the matching controls. The prop and unit lists come from the
 * game definition loaded in the constructor. Players and the CreatedPlayers items are filled from
 * outside and must stay in the same order, because a combo box index picks the player. Placed
 * units are kept as slash-separated text in the Placed units list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Moongate.game.maps;
using Moongate.game.players;
using MoonGate.editor;
using MoonGate.system;

namespace Moongate.editor
{
    /// <summary>
    /// The map editor's window: the editing mode, the brush, the prop to place, and the unit to
    /// place with the player it is placed for. Units placed or loaded are listed as
    /// "pid/gid/x/y/rot", the text Editor.SaveMap reads back.
    /// </summary>
    public class EditorForm : Form
    {
        public ChangeModeDelegate changeModeCallback;
        public AddGhostDelegate addGhostCallback;
        public AddUnitDelegate addUnitCallback;

        public List<Player> Players;
        public readonly ComboBox CreatedPlayers = new ComboBox();

        private readonly ComboBox modes = new ComboBox();
        private readonly NumericUpDown brushSize = new NumericUpDown();
        private readonly ComboBox texture = new ComboBox();
        private readonly ListBox props = new ListBox();
        private readonly ListBox units = new ListBox();
        private readonly NumericUpDown unitRotation = new NumericUpDown();
        private readonly ListBox createdObjects = new ListBox();

        public EditorForm()
        {
            Text = "Editor";
            ClientSize = new System.Drawing.Size(220, 560);

            // Only the modes the editor's input handler acts on are offered.
            modes.Items.AddRange(new object[] { EditorMode.TEXTURE_PAINT, EditorMode.TERRAIN_ELEVATE, EditorMode.EVIRO_PLACEMENT, EditorMode.UNIT_PLACEMENT });
            // The cast back works because the items added are the EditorMode values themselves.
            modes.SelectedIndexChanged += delegate { changeModeCallback((EditorMode)modes.SelectedItem); };
            brushSize.Minimum = 1;
            brushSize.Value = 10;
            texture.Items.AddRange(new object[] { "Dirt", "Grass", "Rock", "Snow" });
            texture.SelectedIndex = 0;

            // Props are any model; units are the game definition's prototypes.
            var gm = new GameModels();
            IOManager.LoadFile(Settings.gameDef, ref gm);
            foreach (ModelInfo model in gm.models)
                props.Items.Add(model.path.Remove(0, model.path.LastIndexOf('/') + 1).ToUpper());
            foreach (ProtoInfo proto in gm.prototypes)
                units.Items.Add(proto.key);
            // SelectedItem is null when the selection is cleared; the check keeps a null name from
            // reaching the callback.
            props.SelectedIndexChanged += delegate { if (props.SelectedItem != null) addGhostCallback((string)props.SelectedItem); };

            unitRotation.DecimalPlaces = 2;
            unitRotation.Maximum = 7;
            // Any of these three changing re-sends the whole unit choice, so the callback gets the
            // current player, prototype and rotation together.
            units.SelectedIndexChanged += delegate { UnitChanged(); };
            unitRotation.ValueChanged += delegate { UnitChanged(); };
            CreatedPlayers.SelectedIndexChanged += delegate { UnitChanged(); };

            int y = 5;
            foreach (Control c in new Control[] { Label("Mode"), modes, Label("Brush size"), brushSize, Label("Texture"), texture,
                Label("Props"), props, Label("Player"), CreatedPlayers, Label("Units"), units, Label("Unit rotation"), unitRotation,
                Label("Placed units"), createdObjects })
            {
                // List boxes get 80 pixels, other controls 20; y moves down by each height plus a
                // 2-pixel gap, so a label at 5 puts the next control at 27.
                c.SetBounds(5, y, 210, c is ListBox ? 80 : 20);
                y += c.Height + 2;
                Controls.Add(c);
            }
        }

        /// <summary>True while the form has the focus.</summary>
        public bool FormActivated
        {
            get { return ContainsFocus; }
        }

        public int BrushSize
        {
            get { return (int)brushSize.Value; }
        }

        public byte TextureIndex
        {
            // Follows the item order Dirt, Grass, Rock, Snow; the constructor selects index 0.
            get { return (byte)texture.SelectedIndex; }
        }

        public ListBox.ObjectCollection CreatedObjects
        {
            get { return createdObjects.Items; }
        }

        public void StoreUnit(int pid, string gid, Vector2 pos, float rot)
        {
            // E.g. player 1 placing "tank" at (12.5, 40) with rotation 0 gives "1/tank/12.5/40/0";
            // the numbers use the current culture's formatting.
            createdObjects.Items.Add(pid + "/" + gid + "/" + pos.X + "/" + pos.Y + "/" + rot);
        }

        private void UnitChanged()
        {
            if (units.SelectedItem != null && CreatedPlayers.SelectedIndex >= 0)
                addUnitCallback(Players[CreatedPlayers.SelectedIndex].ID, (string)units.SelectedItem, (float)unitRotation.Value);
        }

        private static Label Label(string text)
        {
            return new Label { Text = text };
        }

        /// <summary>Closing the window only hides it; the editor shows it again.</summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Only a close by the user is cancelled; for other reasons the close goes ahead,
            // though the form is hidden either way.
            e.Cancel = e.CloseReason == CloseReason.UserClosing;
            Hide();
        }
    }
}
