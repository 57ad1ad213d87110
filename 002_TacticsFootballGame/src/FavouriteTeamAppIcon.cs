/*
 * Sets the macOS Dock icon to a large portrait tied to the favourite national team, by calling
 * AppKit directly through the Objective-C runtime. Before the first scene loads, the saved
 * favourite is applied, and Apply can be called again later with a new choice. A null team
 * restores the default icon. Otherwise the portrait is loaded from Resources, re-rendered into a
 * readable texture and encoded as PNG. The PNG bytes are then wrapped in NSData, decoded into an
 * NSImage and handed to the shared NSApplication. On any other platform nothing happens.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace TacticsFootball.Game
{
    public static class FavouriteTeamAppIcon
    {
        /// <summary>
        /// Every binding targets the Objective-C runtime library at its fixed macOS path, so these
        /// may only be called on macOS, which Apply checks first.
        /// </summary>
        [DllImport("/usr/lib/libobjc.A.dylib", EntryPoint = "objc_getClass", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr objc_getClass(string name);

        [DllImport("/usr/lib/libobjc.A.dylib", EntryPoint = "sel_registerName", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr sel_registerName(string name);

        /// <summary>
        /// objc_msgSend is bound several times with different signatures, and each overload must
        /// match the argument and return types of the selector it is sent with.
        /// </summary>
        [DllImport("/usr/lib/libobjc.A.dylib", EntryPoint = "objc_msgSend", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr SendObjectMessage(IntPtr receiver, IntPtr selector);

        [DllImport("/usr/lib/libobjc.A.dylib", EntryPoint = "objc_msgSend", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr SendObjectMessage(IntPtr receiver, IntPtr selector, IntPtr argument);

        /// <summary>
        /// This overload serves dataWithBytes:length:, whose length is an unsigned pointer-sized
        /// NSUInteger.
        /// </summary>
        [DllImport("/usr/lib/libobjc.A.dylib", EntryPoint = "objc_msgSend", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr SendObjectMessage(
            IntPtr receiver,
            IntPtr selector,
            IntPtr firstArgument,
            UIntPtr secondArgument);

        [DllImport("/usr/lib/libobjc.A.dylib", EntryPoint = "objc_msgSend", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SendVoidMessage(IntPtr receiver, IntPtr selector);

        [DllImport("/usr/lib/libobjc.A.dylib", EntryPoint = "objc_msgSend", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SendVoidMessage(IntPtr receiver, IntPtr selector, IntPtr argument);

        /// <summary>
        /// Runs once per launch before the first scene loads, so the Dock shows the saved favourite
        /// from the start.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void ApplySavedFavouriteOnStartup()
        {
            Apply(TeamPreferences.FavouriteTeam);
        }

        public static void Apply(NationalTeam? team)
        {
            // Covers both the built player and the editor running on macOS, and the native calls
            // below must not run anywhere else.
            if (Application.platform != RuntimePlatform.OSXPlayer
                && Application.platform != RuntimePlatform.OSXEditor)
            {
                return;
            }

            ApplyMacDockIcon(team);
        }

        private static void ApplyMacDockIcon(NationalTeam? team)
        {
            IntPtr application = SendObjectMessage(
                objc_getClass("NSApplication"),
                sel_registerName("sharedApplication"));
            IntPtr setIcon = sel_registerName("setApplicationIconImage:");

            // Sending nil to setApplicationIconImage: restores the application's default icon.
            if (!team.HasValue)
            {
                SendVoidMessage(application, setIcon, IntPtr.Zero);
                return;
            }

            Texture2D portrait = Resources.Load<Texture2D>(StarPortraitPath(team.Value));
            // Resources.Load returns null when no asset exists at the path, and in that case the
            // current icon is left as it is.
            if (portrait == null)
            {
                Debug.LogWarning($"Cannot set the macOS Dock icon: missing star portrait for {team.Value}.");
                return;
            }

            byte[] pngData = EncodeReadablePng(portrait);
            // Pinning stops the garbage collector from moving the array while its address is in
            // native hands. NSData's dataWithBytes:length: copies the bytes, so the handle can be
            // freed once the call returns.
            GCHandle handle = GCHandle.Alloc(pngData, GCHandleType.Pinned);
            try
            {
                IntPtr data = SendObjectMessage(
                    objc_getClass("NSData"),
                    sel_registerName("dataWithBytes:length:"),
                    handle.AddrOfPinnedObject(),
                    new UIntPtr((uint)pngData.Length));
                IntPtr imageAlloc = SendObjectMessage(objc_getClass("NSImage"), sel_registerName("alloc"));
                // alloc followed by initWithData: yields an image this code owns, or nil when the
                // PNG bytes cannot be decoded.
                IntPtr image = SendObjectMessage(imageAlloc, sel_registerName("initWithData:"), data);
                if (image == IntPtr.Zero)
                {
                    Debug.LogWarning($"Cannot decode the macOS Dock icon for {team.Value}.");
                    return;
                }

                SendVoidMessage(application, setIcon, image);
                // The application keeps its own reference to the icon, so this release balances
                // the alloc above.
                SendVoidMessage(image, sel_registerName("release"));
            }
            finally
            {
                // Also runs on the early return after a failed decode, so the pin is never leaked.
                handle.Free();
            }
        }

        private static byte[] EncodeReadablePng(Texture2D source)
        {
            // ReadPixels reads from RenderTexture.active, so the caller's active target is saved
            // here and restored in finally.
            RenderTexture previous = RenderTexture.active;
            // Blitting into a temporary render texture lets the portrait be read back even when
            // the imported texture is compressed or not CPU-readable.
            RenderTexture target = RenderTexture.GetTemporary(
                source.width,
                source.height,
                0,
                RenderTextureFormat.ARGB32,
                RenderTextureReadWrite.sRGB);
            // RGB24 holds no alpha, so the encoded PNG has no alpha channel.
            Texture2D readable = new Texture2D(source.width, source.height, TextureFormat.RGB24, false);

            try
            {
                Graphics.Blit(source, target);
                RenderTexture.active = target;
                readable.ReadPixels(new Rect(0f, 0f, source.width, source.height), 0, 0);
                readable.Apply();
                return readable.EncodeToPNG();
            }
            finally
            {
                RenderTexture.active = previous;
                RenderTexture.ReleaseTemporary(target);
                // The intermediate texture is destroyed on every path, so only the encoded bytes
                // leave this method.
                UnityEngine.Object.Destroy(readable);
            }
        }

        /// <summary>
        /// Maps each listed team to a Resources path, and any value without its own case falls to
        /// the default path.
        /// </summary>
        private static string StarPortraitPath(NationalTeam team)
        {
            switch (team)
            {
                case NationalTeam.Italy: return "Portraits/Italy/Large/Donnarumma";
                case NationalTeam.England: return "Portraits/England/Large/Kane";
                case NationalTeam.Norway: return "Portraits/Norway/Large/Haaland";
                case NationalTeam.Spain: return "Portraits/Spain/Large/Lamine Yamal";
                case NationalTeam.Poland: return "Portraits/Poland/Large/Lewandowski";
                case NationalTeam.Argentina: return "Portraits/Argentina/Large/Messi";
                case NationalTeam.France: return "Portraits/France/Large/Mbappe";
                case NationalTeam.Morocco: return "Portraits/Morocco/Large/Hakimi";
                case NationalTeam.Belgium: return "Portraits/Belgium/Large/De Bruyne";
                case NationalTeam.Switzerland: return "Portraits/Switzerland/Large/Xhaka";
                case NationalTeam.Brazil: return "Portraits/Brazil/Large/Vinicius Jr";
                case NationalTeam.Portugal: return "Portraits/Portugal/Large/Cristiano Ronaldo";
                case NationalTeam.Netherlands: return "Portraits/Netherlands/Large/Van Dijk";
                default: return "Portraits/Mexico/Large/Edson Alvarez";
            }
        }
    }
}
