// Stand-in for the game's HUD, player and flashlight classes that the plug-in patches or reads.
using System.Runtime.CompilerServices;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.UI;

public class HUDManager : NetworkBehaviour
{
    public static HUDManager Instance { get; private set; }

    public Camera UICamera;
    public CustomPassVolume mainCustomPass;
    public RawImage playerScreenTexture;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
        Instance = this;
    }
}

public class GrabbableObject : NetworkBehaviour
{
    public bool isBeingUsed;

    /// <summary>
    /// Empty in this stub, unlike the game's item Start, which sets the item up.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void Start()
    {
    }
}

public class FlashlightItem : GrabbableObject
{
    public Light flashlightBulb;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Start()
    {
        base.Start();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SwitchFlashlight(bool on)
    {
        flashlightBulb.enabled = on;
    }
}

namespace GameNetcodeStuff
{
    public class PlayerControllerB : NetworkBehaviour
    {
        public Light nightVision;
        public Transform localVisor;
        public bool isPlayerControlled;
        public Camera gameplayCamera;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetNightVisionEnabled(bool enable)
        {
            nightVision.enabled = enable;
        }

        /// <summary>
        /// Empty in this stub, unlike the game's per-frame player update.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Update()
        {
        }
    }
}
