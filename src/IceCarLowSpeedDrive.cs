/*
 * Scales the horizontal drive force a unit applies in MovementHandler.Move, without clamping
 * velocity. Awake installs a Harmony transpiler once per process. The transpiler reroutes both
 * AddForce calls in Move through ApplyDrive. ApplyDrive uses Find to check whether the moving unit
 * carries this component, and passes the force through unchanged when it does not.
 */
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;

namespace IceCarModaaa
{
    [DisallowMultipleComponent]
    [AddComponentMenu("IceCarModaaa/Low Speed Drive")]
    public sealed class IceCarLowSpeedDrive : MonoBehaviour
    {
        const string HarmonyId = "icecarmodaaa.lowspeeddrive";
        /// <summary>
        /// Set before patching, so installation is tried at most once per process, even when it
        /// fails.
        /// </summary>
        static bool attempted;

        [Tooltip("Keep stronger horizontal drive at low speed and taper it near cruise speed. Does not clamp velocity.")]
        public bool enabledDrive = true;
        [Tooltip("World units per second along the current horizontal drive direction. Not a hard speed limit."), Min(0.1f)] public float cruiseSpeed = 2f;
        [Tooltip("Maximum multiplier of the existing vanilla horizontal drive. Blueprint movement speed still affects available drive."), Min(1f)] public float lowSpeedForceMultiplier = 3f;
        [Tooltip("Fraction of cruise speed where full drive starts tapering to zero."), Range(0f, .95f)] public float driveTaperStart = .5f;

        void Awake() => Install();

        void Start()
        {
            if (GetComponent<Landfall.TABS.Unit>() == null) Debug.LogWarning("[IceCarLowSpeedDrive] Attach to the UnitBase root containing Unit: " + name, this);
        }

        internal static void Install()
        {
            // Outside play mode nothing is patched and attempted stays false, so a later call in
            // play mode can still install.
            if (attempted || !Application.isPlaying) return; attempted = true;
            var harmony = new Harmony(HarmonyId);
            var target = AccessTools.DeclaredMethod(typeof(MovementHandler), "Move",
                new[] { typeof(RigidbodyHolder), typeof(MovementInstance) });
            try
            {
                if (target == null) throw new System.MissingMethodException("MovementHandler.Move");
                harmony.Patch(target, transpiler: new HarmonyMethod(typeof(IceCarLowSpeedDrive), nameof(ReplaceDrive)));
                Debug.Log("[IceCarLowSpeedDrive] Installed: opt-in horizontal drive scaling; no velocity clamp.");
            }
            catch (System.Exception exception)
            {
                // Removes only the patches under this Harmony id, which leaves Move unpatched so
                // vanilla movement continues.
                if (target != null) harmony.Unpatch(target, HarmonyPatchType.All, HarmonyId);
                Debug.LogError("[IceCarLowSpeedDrive] Installation failed; vanilla movement retained. " + exception);
            }
        }

        /// <summary>
        /// Turns each Rigidbody.AddForce(Vector3, ForceMode) call into ApplyDrive(rig, force, mode,
        /// handler). The rigidbody, force and mode already on the stack become the first three
        /// arguments, and an inserted ldarg_0 pushes the MovementHandler instance as the fourth.
        /// </summary>
        static IEnumerable<CodeInstruction> ReplaceDrive(IEnumerable<CodeInstruction> instructions)
        {
            var addForce = AccessTools.Method(typeof(Rigidbody), nameof(Rigidbody.AddForce), new[] { typeof(Vector3), typeof(ForceMode) });
            var helper = AccessTools.Method(typeof(IceCarLowSpeedDrive), nameof(ApplyDrive));
            var result = new List<CodeInstruction>(); int count = 0;
            foreach (var instruction in instructions)
            {
                if ((instruction.opcode == OpCodes.Call || instruction.opcode == OpCodes.Callvirt) && Equals(instruction.operand, addForce))
                {
                    var target = new CodeInstruction(OpCodes.Ldarg_0);
                    // Labels and exception blocks move onto the inserted load, so a jump that
                    // targeted the call still pushes the handler first; otherwise the stack would
                    // be one argument short.
                    target.labels.AddRange(instruction.labels); target.blocks.AddRange(instruction.blocks);
                    instruction.labels.Clear(); instruction.blocks.Clear(); result.Add(target);
                    instruction.opcode = OpCodes.Call; instruction.operand = helper; count++;
                }
                result.Add(instruction);
            }
            // Any count other than two throws, which surfaces inside harmony.Patch and is caught
            // by Install.
            if (count != 2) throw new System.InvalidOperationException("Unsupported MovementHandler.Move IL: force calls=" + count);
            return result;
        }

        internal static IceCarLowSpeedDrive Find(Component target)
        {
            if (target == null) return null;
            var unit = target.GetComponentInParent<Landfall.TABS.Unit>();
            if (unit == null || unit.dead) return null;
            var modifier = unit.GetComponent<IceCarLowSpeedDrive>();
            return modifier != null && modifier.isActiveAndEnabled ? modifier : null;
        }

        static void ApplyDrive(Rigidbody rig, Vector3 force, ForceMode mode, MovementHandler handler)
        {
            var modifier = Find(handler); var data = handler.data;
            // Only Acceleration-mode forces on a grounded, living unit with a main rigidbody are
            // scaled; every other call reaches AddForce unchanged.
            if (modifier != null && modifier.enabledDrive && data != null && !data.Dead && data.isGrounded && data.mainRig != null && mode == ForceMode.Acceleration)
            {
                var direction = new Vector3(force.x, 0f, force.z);
                if (direction.sqrMagnitude > 1e-6f)
                {
                    // Speed along the horizontal drive direction; moving against it gives a
                    // negative value and therefore the full multiplier.
                    float forward = Vector3.Dot(data.mainRig.velocity, direction.normalized);
                    float cruise = Mathf.Max(.1f, modifier.cruiseSpeed);
                    float taper = cruise * Mathf.Clamp(modifier.driveTaperStart, 0f, .95f);
                    // Example with cruise 2 and taper start .5: taper is 1. A forward speed of 1
                    // or less gives low 0 and multiplier 3. A speed of 1.5 gives low .5,
                    // SmoothStep .5 and multiplier 1.5. A speed of 2 or more gives multiplier 0,
                    // so the horizontal force drops below vanilla and vanishes at cruise.
                    float low = Mathf.InverseLerp(taper, cruise, forward);
                    float multiplier = Mathf.Max(1f, modifier.lowSpeedForceMultiplier) * (1f - Mathf.SmoothStep(0f, 1f, low));
                    // The vertical component of the force is left as it was.
                    force.x *= multiplier; force.z *= multiplier;
                }
            }
            rig.AddForce(force, mode);
        }
    }
}
