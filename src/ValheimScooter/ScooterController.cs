/*
 * Drives a scooter on the ZDO owner and shows its state on every client. A rider's input, jumps,
 * horn, signals, headlight and slot changes go out as RPCs. Input RPCs store values that Drive
 * consumes in each owner step. The others write ZDO keys that Update reads each frame to light the
 * lamps, show the fitted accessories and run the motor sound. The basket and trunk come from
 * ScooterCompartments and are read off the ZDO. Following a portal uses a static portal that
 * NotePortal sets and the owner's PortalTick uses up.
 */
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace ValheimScooter
{
    /// <summary>
    /// The scooter itself: drives it for whoever sits in the seat, and keeps its
    /// accessories, storage, horn, motor and lights. Input reaches the owner through
    /// the scooter's ZNetView; what every client shows is read off its ZDO.
    /// </summary>
    public class ScooterController : MonoBehaviour
    {
        // Nodes of the CG350 model, and keys of the scooter's ZDO.
        private const string HeadlightNode = "Headlight";
        private const string LampLeftNode = "IndicatorLeft";
        private const string LampRightNode = "IndicatorRight";
        private const string HornNode = "Horn";
        private const string MotorNode = "Motor";
        /// <summary>
        /// The slot's enum number is appended to this key, so Front is stored under cg350_slot_1
        /// and Side under cg350_slot_0.
        /// </summary>
        private const string SlotKey = "cg350_slot_";
        private const string SignalKey = "cg350_signal";
        private const string HeadlightKey = "cg350_headlight";

        // Turn signal states, and the headlight's override (0 follows the night).
        private const int SignalLeft = 1, SignalRight = 2, SignalHazard = 3;
        /// <summary>
        /// Both overrides are nonzero, so a stored 0 can mean automatic.
        /// </summary>
        private const int HeadlightOn = 1, HeadlightOff = 2;

        private const float Gravity = 20f;
        /// <summary>
        /// Drive zeroes input older than this, so when the driver's RPCs stop, the scooter slows to
        /// a halt instead of holding its last throttle.
        /// </summary>
        private const float InputTimeout = 0.25f;
        /// <summary>
        /// One blink cycle per second; the lamps are lit in its first half.
        /// </summary>
        private const float BlinkPeriod = 1f;

        /// <summary>
        /// Reads InventoryGui's private open container, so SidecarRemoved can tell whether this
        /// scooter's storage is on screen.
        /// </summary>
        private static readonly AccessTools.FieldRef<InventoryGui, Container> s_currentContainer =
            AccessTools.FieldRefAccess<InventoryGui, Container>("m_currentContainer");

        /// <summary>
        /// Static, so it is shared by all scooters: the first owner PortalTick that gets past its
        /// checks clears it.
        /// </summary>
        private static TeleportWorld s_portal;

        private ZNetView m_nview;
        private Character m_character;
        private Sadle m_sadle;
        private SidecarSeat m_seat;
        private ScooterCompartments m_compartments;
        private Transform m_model;
        private Light m_headlight, m_lampLeft, m_lampRight;
        private AudioSource m_horn, m_motor;
        private Demister m_demister;
        private Transform[] m_parts;

        private Vector3 m_input;
        /// <summary>
        /// m_lift is vertical speed; m_skill scales the stamina drain.
        /// </summary>
        private float m_inputTime, m_skill, m_speed, m_lift;
        /// <summary>
        /// m_flat marks an emptied charge until it is full again.
        /// </summary>
        private bool m_jump, m_flat;
        /// <summary>
        /// Starts at MaxValue so the first Update refreshes the accessory models.
        /// </summary>
        private uint m_shownRevision = uint.MaxValue;

        // The controller of the scooter that a component belongs to.
        public static ScooterController Of(Component c)
        {
            return c != null ? c.GetComponentInParent<ScooterController>() : null;
        }

        public bool Driving
        {
            get { return m_sadle != null && m_sadle.HaveValidUser(); }
        }

        private void Awake()
        {
            m_nview = GetComponent<ZNetView>();
            m_character = GetComponent<Character>();
            // The saddle is taken from the Tameable rather than looked up, so Driving follows
            // whichever Sadle it names.
            m_sadle = GetComponent<Tameable>().m_saddle;
            m_seat = GetComponentInChildren<SidecarSeat>(true);
            m_compartments = GetComponentInChildren<ScooterCompartments>(true);
            m_model = transform.Find(ScooterSetup.ModelAsset);
            m_headlight = Node<Light>(HeadlightNode);
            m_lampLeft = Node<Light>(LampLeftNode);
            m_lampRight = Node<Light>(LampRightNode);
            m_horn = Node<AudioSource>(HornNode);
            m_motor = Node<AudioSource>(MotorNode);
            // m_parts lines up index for index with Accessory.All, which Update relies on to show
            // each part. A part missing from the model is null.
            m_parts = Accessory.All.Select(a => Part(a.ModelRoot)).ToArray();

            // The headlight's demister reaches from the nose to the end of its range.
            GameObject clear = new GameObject("HeadlightDemister");
            // Created inactive; Update turns it on only while the headlight is lit and the demist
            // range is above zero.
            clear.SetActive(false);
            clear.transform.SetParent(transform, false);
            m_demister = clear.AddComponent<Demister>();
            m_demister.m_forceField = clear.AddComponent<ParticleSystemForceField>();
            if (m_motor != null) m_motor.loop = true;

            m_nview.Register<Vector3, float>("CG350_Drive", RPC_Drive);
            m_nview.Register("CG350_Jump", sender => m_jump = true);
            m_nview.Register("CG350_Honk", RPC_Honk);
            m_nview.Register<int>("CG350_Signal", RPC_Signal);
            m_nview.Register("CG350_Headlight", RPC_Headlight);
            // Value 0 empties the slot, as RequestRemove sends.
            m_nview.Register<int, int>("CG350_Slot", (sender, slot, value) => m_nview.GetZDO().Set(SlotKey + slot, value));
            m_nview.Register("CG350_Eject", RPC_Eject);
        }

        private Transform Part(string name)
        {
            // The search includes inactive children, so parts that Update has hidden are still
            // found.
            return m_model != null ? m_model.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name == name) : null;
        }

        private T Node<T>(string name) where T : Component
        {
            Transform node = Part(name);
            return node != null ? node.GetComponent<T>() : null;
        }

        // Riding and driving.

        // The rider's input: x steers, y is Run (hare), z is the throttle.
        public void SendDrive(Vector3 input, float skill)
        {
            m_nview.InvokeRPC("CG350_Drive", input, skill);
        }

        public void RequestJump()
        {
            m_nview.InvokeRPC("CG350_Jump");
        }

        private void RPC_Drive(long sender, Vector3 input, float skill)
        {
            m_input = input;
            m_skill = skill;
            // Stamped so that Drive can drop stale input after InputTimeout.
            m_inputTime = Time.time;
        }

        /// <summary>
        /// The owner's riding step. False when nobody drives, so the idle AI runs.
        /// </summary>
        public bool Drive(Sadle sadle, float dt)
        {
            if (!Driving)
            {
                // Speed is zeroed so that a new rider starts from rest.
                m_speed = 0f;
                return false;
            }
            if (Time.time - m_inputTime > InputTimeout) m_input = Vector3.zero;

            // Hare while Run is held and the charge lasts; an empty charge is tortoise until
            // it has recovered. The ride skill halves the drain at most.
            if (sadle.GetStamina() <= 0f) m_flat = true;
            else if (sadle.GetStamina() >= sadle.GetMaxStamina()) m_flat = false;
            // Hare needs Run held and a charge that isn't flat, and stamina drains only while the
            // throttle is nonzero. Skill 0.4 gives a factor of 0.8 of the run drain.
            bool hare = m_input.y > 0f && !m_flat;
            if (hare && m_input.z != 0f)
                sadle.UseStamina(sadle.m_runStaminaDrain * (1f - 0.5f * m_skill) * dt);

            float top = hare ? m_character.m_runSpeed : m_character.m_walkSpeed;
            // The blend fraction is acceleration × 50 × dt, clamped to 1. With acceleration 0.5
            // and dt 0.02, it is 0.5, so speed closes half the gap each step. A negative throttle
            // reverses.
            m_speed = Mathf.Lerp(m_speed, m_input.z * top, Mathf.Clamp01(m_character.m_acceleration * 50f * dt));
            float turn = hare ? m_character.m_runTurnSpeed : m_character.m_turnSpeed;
            // Yaw is added about world up at turn degrees per second, scaled by the steer input.
            transform.rotation = Quaternion.Euler(0f, m_input.x * turn * dt, 0f) * transform.rotation;

            // The position is moved straight along forward, with no collision test.
            Vector3 pos = transform.position + transform.forward * (m_speed * dt);
            float ground = pos.y;
            // Without a ZoneSystem the ground is taken as the current height, so the scooter holds
            // its level.
            if (ZoneSystem.instance != null) ZoneSystem.instance.GetGroundHeight(pos, out ground);
            // A jump starts only within 0.01 of the ground, and m_jump is cleared every step, so a
            // request made in the air is lost.
            if (m_jump && pos.y <= ground + 0.01f) m_lift = m_character.m_jumpForce;
            m_jump = false;
            // With a jump force of 8, lift reaches 0 after 0.4 s, for a peak near 8²/(2×20) = 1.6
            // m.
            m_lift -= Gravity * dt;
            pos.y += m_lift * dt;
            if (pos.y <= ground)
            {
                pos.y = ground;
                m_lift = 0f;
            }
            transform.position = pos;
            return true;
        }

        // Storage and portals.

        internal Inventory ReadCompartment(Compartment compartment)
        {
            return m_compartments.Read(compartment);
        }

        internal bool OpenCompartment(Compartment compartment, Humanoid user, bool hold)
        {
            // Presses that are held open nothing.
            return !hold && m_compartments != null && m_compartments.Open(compartment, user);
        }

        internal bool StorageTeleportable(bool allowAllItems)
        {
            // Both compartments are read from the ZDO, so the one not loaded into the container is
            // checked too. A scooter without storage counts as teleportable.
            return allowAllItems || m_compartments == null
                || (ReadCompartment(Compartment.Basket).IsTeleportable() && ReadCompartment(Compartment.Trunk).IsTeleportable());
        }

        // The portal the driver rides into; the scooter follows only a portal.
        internal static void NotePortal(TeleportWorld portal)
        {
            s_portal = portal;
        }

        /// <summary>
        /// Each teleport frame of the driver: once the target is ready (or the
        /// teleport has landed), the scooter goes there, and its riders with it.
        /// </summary>
        internal void PortalTick(Player player, bool teleporting, bool ready, Vector3 pos, Quaternion rot)
        {
            // The scooter waits while the teleport isn't ready and moves at once when called after
            // landing. Only the owner moves it, and clearing s_portal keeps one portal ride to one
            // move.
            if (s_portal == null || (teleporting && !ready) || !m_nview.IsOwner()) return;
            s_portal = null;
            m_speed = 0f;
            transform.SetPositionAndRotation(pos, rot);
        }

        // Accessories.

        internal Accessory Fitted(Slot slot)
        {
            // The stored int is mapped back to an accessory for the slot; 0, as written on
            // removal, gives none.
            return Accessory.In(slot, m_nview.GetZDO().GetInt(SlotKey + (int)slot));
        }

        public bool SidecarFitted
        {
            get { return Fitted(Slot.Side) == Accessory.Sidecar; }
        }

        // Fits an accessory from the user's inventory on a parked scooter.
        internal bool Fit(Accessory a, Humanoid user, ItemDrop.ItemData item)
        {
            // Fitting is refused while the scooter is ridden or the slot is taken.
            if (Driving || Fitted(a.Slot) != null)
            {
                user.Message(MessageHud.MessageType.Center, "$msg_cantdoit");
                return false;
            }
            // The slot is written by the RPC handler, while the item leaves the user's inventory
            // here.
            m_nview.InvokeRPC("CG350_Slot", (int)a.Slot, a.Value);
            user.GetInventory().RemoveItem(item);
            user.Message(MessageHud.MessageType.Center, "$cg350_" + a.Id + "_fitted");
            return true;
        }

        internal void RequestRemove(Accessory a, Humanoid user)
        {
            if (Fitted(a.Slot) != a || !a.CanRemove(this, user)) return;
            // After the slot is cleared, a fresh item from ObjectDB goes back to the user, and
            // then the accessory's own removal step runs.
            m_nview.InvokeRPC("CG350_Slot", (int)a.Slot, 0);
            user.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab(a.ItemName), 1);
            a.OnRemoved(this);
        }

        internal Player Passenger()
        {
            if (m_seat == null) return null;
            // The passenger is any player attached at the sidecar seat's attach point.
            return Player.GetAllPlayers().FirstOrDefault(p => p.IsAttached() && p.GetAttachPoint() == m_seat.m_attachPoint);
        }

        internal bool SidecarCanRemove(Humanoid user)
        {
            // The trunk is read from the ZDO, so its items count even while the basket is loaded.
            if (ReadCompartment(Compartment.Trunk).NrOfItems() > 0)
            {
                user.Message(MessageHud.MessageType.Center, "$cg350_trunk_notempty");
                return false;
            }
            if (Passenger() != null)
            {
                user.Message(MessageHud.MessageType.Center, "$msg_blocked");
                return false;
            }
            return true;
        }

        // What the sidecar alone leaves behind goes with it: an open trunk closes.
        internal void SidecarRemoved()
        {
            InventoryGui gui = InventoryGui.instance;
            // The inventory closes only when it shows this scooter's container with the trunk
            // loaded.
            if (gui != null && m_compartments != null && s_currentContainer(gui) == m_compartments.Container
                && m_compartments.Loaded == Compartment.Trunk)
                gui.Hide();
        }

        private void RPC_Eject(long sender)
        {
            Player passenger = Passenger();
            if (passenger == null) return;
            passenger.AttachStop();
            Rigidbody body = passenger.GetComponent<Rigidbody>();
            // The passenger is detached and thrown up at 15 before the eject effect is added.
            if (body != null) body.velocity = Vector3.up * 15f;
            passenger.GetSEMan().AddStatusEffect(SidecarItem.EjectedEffectHash, true);
            passenger.Message(MessageHud.MessageType.Center, "$cg350_ejected");
        }

        // Horn, motor and lights.

        public void Honk()
        {
            // Sent to everybody, so each client plays the horn on its own copy.
            m_nview.InvokeRPC(ZNetView.Everybody, "CG350_Honk");
        }

        private void RPC_Honk(long sender)
        {
            // A honk while the horn plays is ignored; the volume is read from the config at each
            // play.
            if (m_horn == null || m_horn.isPlaying) return;
            m_horn.volume = ScooterConfig.HornVolume.Value;
            m_horn.Play();
        }

        // The same signal again cancels; another one switches.
        private void RPC_Signal(long sender, int signal)
        {
            // With Left stored, pressing Left stores 0, and pressing Hazard stores 3.
            m_nview.GetZDO().Set(SignalKey, m_nview.GetZDO().GetInt(SignalKey) == signal ? 0 : signal);
        }

        // Overrides the automatic state; pressed again, back to automatic.
        private void RPC_Headlight(long sender)
        {
            ZDO zdo = m_nview.GetZDO();
            // The override is the opposite of what automatic shows now: at night, from 0, it
            // stores Off. Pressing again returns to 0.
            zdo.Set(HeadlightKey, zdo.GetInt(HeadlightKey) != 0 ? 0 : EnvMan.IsNight() ? HeadlightOff : HeadlightOn);
        }

        internal bool HeadlightLit()
        {
            int mode = m_nview.GetZDO().GetInt(HeadlightKey);
            // Lit when forced on, or when automatic and it is night.
            return mode == HeadlightOn || (mode == 0 && EnvMan.IsNight());
        }

        private void Update()
        {
            if (m_nview == null || !m_nview.IsValid()) return;

            Player local = Player.m_localPlayer;
            // Only the local player whose controller is this saddle reads the keys. Eject goes to
            // everybody, so each client runs it.
            if (local != null && m_sadle != null && local.GetDoodadController() == (IDoodadController)m_sadle)
            {
                if (ScooterConfig.KeyLeft.Value.IsDown()) m_nview.InvokeRPC("CG350_Signal", SignalLeft);
                if (ScooterConfig.KeyRight.Value.IsDown()) m_nview.InvokeRPC("CG350_Signal", SignalRight);
                if (ScooterConfig.KeyHazard.Value.IsDown()) m_nview.InvokeRPC("CG350_Signal", SignalHazard);
                if (ScooterConfig.KeyHeadlight.Value.IsDown()) m_nview.InvokeRPC("CG350_Headlight");
                if (ScooterConfig.KeyEject.Value.IsDown()) m_nview.InvokeRPC(ZNetView.Everybody, "CG350_Eject");
            }

            ZDO zdo = m_nview.GetZDO();
            // Parts are re-shown only when the ZDO's data revision changes, not every frame.
            if (zdo.DataRevision != m_shownRevision)
            {
                m_shownRevision = zdo.DataRevision;
                for (int i = 0; i < m_parts.Length; i++)
                    if (m_parts[i] != null) m_parts[i].gameObject.SetActive(Fitted(Accessory.All[i].Slot) == Accessory.All[i]);
            }

            int signal = zdo.GetInt(SignalKey);
            // At Time 3.3 the remainder 0.3 is under 0.5, so the lamps are lit; at 3.7 they are
            // dark.
            bool blink = Time.time % BlinkPeriod < BlinkPeriod * 0.5f;
            if (m_lampLeft != null) m_lampLeft.enabled = blink && (signal == SignalLeft || signal == SignalHazard);
            if (m_lampRight != null) m_lampRight.enabled = blink && (signal == SignalRight || signal == SignalHazard);

            bool lit = HeadlightLit();
            if (m_headlight != null) m_headlight.enabled = lit;
            float range = ScooterConfig.HeadlightDemistRange.Value;
            m_demister.gameObject.SetActive(lit && range > 0f);
            // Centred half the range ahead, with an end range of half the range, the field reaches
            // from the nose to the full range. A range of 20 gives a centre 10 ahead and a reach
            // of 10.
            m_demister.transform.localPosition = Vector3.forward * (range * 0.5f);
            m_demister.m_forceField.endRange = range * 0.5f;

            if (m_motor != null)
            {
                m_motor.volume = ScooterConfig.MotorVolume.Value;
                // The motor loops while the scooter is driven and stops when it isn't.
                if (Driving && !m_motor.isPlaying) m_motor.Play();
                else if (!Driving && m_motor.isPlaying) m_motor.Stop();
            }
        }
    }
}
