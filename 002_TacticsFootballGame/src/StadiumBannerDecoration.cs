/*
 * Builds and maintains a ring of team-coloured banners around the pitch under one generated child
 * object. Rebuild clears the old banners, makes three per stand and two at each goal end, then
 * calls Remount to snap every banner onto the apron edges. Each banner is a bevelled plaque mesh
 * with a world-space canvas slogan. StadiumBannerFacingVisibility hides that canvas unless the
 * main camera is on its side, and StadiumBannerRelief layers the text mesh into a shadowed,
 * stepped relief. Materials, meshes and the used-slogan set are owned by StadiumBannerDecoration
 * and are released in ClearGeneratedContent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace TacticsFootball.Game
{
    /// <summary>
    /// Mounts team-coloured advertising banners above the apron's front edge.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class StadiumBannerDecoration : MonoBehaviour
    {
        /// <summary>
        /// Every generated banner is a child of this object. Remount and ClearGeneratedContent look
        /// it up by this name when the cached field is null.
        /// </summary>
        private const string RootName = "TeamBanners";
        /// <summary>
        /// Matched as a name prefix, so every renderer under a stand whose name begins with this
        /// counts as part of its apron.
        /// </summary>
        private const string ApronName = "Main_Front_Apron";
        /// <summary>
        /// Offsets from the apron centre as fractions of apron width. BuildStandBanners indexes
        /// this with its loop counter, so BannersPerStand must not exceed its three entries.
        /// </summary>
        private static readonly float[] HorizontalPositions = { -0.29f, 0f, 0.29f };
        private const int BannersPerStand = 3;
        /// <summary>
        /// Banner height and apron clearance are in cell units and are scaled by cellSize wherever
        /// they are used.
        /// </summary>
        private const float BannerHeight = 0.78f;
        private const float ApronClearance = 0.012f;

        /// <summary>
        /// Materials and meshes made with new are not freed when their GameObjects are destroyed,
        /// so they are kept here and destroyed explicitly.
        /// </summary>
        private readonly List<Material> _materials = new List<Material>();
        private readonly List<Mesh> _meshes = new List<Mesh>();
        /// <summary>
        /// Shared by both teams across one build. Because the comparison ignores case, a slogan
        /// used by one nation is skipped for the other, such as TOUS ENSEMBLE for France and
        /// Belgium.
        /// </summary>
        private readonly HashSet<string> _usedSlogans = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private Transform _root;

        public void Rebuild(
            Transform farStand,
            Transform nearStand,
            Bounds pitchApron,
            float cellSize,
            NationalTeam? nationA,
            NationalTeam? nationB,
            Bounds pitchWall)
        {
            // Runs before the null checks, so a call with a missing stand or nation still removes
            // the previous banners.
            ClearGeneratedContent();
            if (nationA == null || nationB == null || farStand == null || nearStand == null) { return; }
            _root = new GameObject(RootName).transform;
            _root.SetParent(transform, false);
            // The swapTeams flag flips the alternation, so the far stand reads A, B, A and the
            // near stand reads B, A, B.
            BuildStandBanners(farStand, pitchApron, cellSize, nationA.Value, nationB.Value, facesPositiveZ: false, swapTeams: false);
            BuildStandBanners(nearStand, pitchApron, cellSize, nationA.Value, nationB.Value, facesPositiveZ: true, swapTeams: true);
            BuildGoalBanners(pitchApron, cellSize, nationA.Value, nationB.Value);
            // The constructors place banners only roughly. This pass sets the final height and
            // edge position for all ten.
            Remount(pitchWall, pitchApron, cellSize);
        }

        /// <summary>Restores the banners to contact themselves with the wall that frames the pitch.</summary>
        public void Remount(Bounds wall, Bounds pitchApron, float cellSize)
        {
            // A null field is resolved by name so that banners already in the hierarchy can be
            // realigned without a Rebuild.
            if (_root == null) { _root = transform.Find(RootName); }
            if (_root == null) { return; }

            // Negative, so subtracting it from max or adding it to min pushes each banner slightly
            // outside the apron edge. With cellSize 1 that is 0.045 units.
            const float wallClearance = -0.045f;
            float z = wallClearance * cellSize;
            foreach (Transform banner in _root)
            {
                Vector3 position = banner.position;
                // The banner is centred half its height plus the clearance above the apron top.
                // With cellSize 1 that gives max.y + 0.402.
                position.y = pitchApron.max.y + (BannerHeight * 0.5f + ApronClearance) * cellSize;
                Quaternion rotation;
                // Goal banners are turned ±90° and face along x, while stand banners are turned 0°
                // or 180° and face along z. The forward x component tells the two apart.
                if (Mathf.Abs(banner.forward.x) > 0.5f)
                {
                    // The side is taken from where the banner already sits relative to the wall
                    // centre, so banners must be roughly placed before this runs.
                    bool negativeSide = position.x < wall.center.x;
                    position.x = negativeSide ? pitchApron.min.x + z : pitchApron.max.x - z;
                    rotation = Quaternion.Euler(0f, negativeSide ? -90f : 90f, 0f);
                }
                else
                {
                    bool farSide = position.z < wall.center.z;
                    position.z = farSide ? pitchApron.min.z + z : pitchApron.max.z - z;
                    // Banners in the low-z half go to min.z and are turned 180°. The others go to
                    // max.z with no rotation, matching what BuildStandBanners produced.
                    rotation = farSide ? Quaternion.Euler(0f, 180f, 0f) : Quaternion.identity;
                }
                banner.SetPositionAndRotation(position, rotation);
            }
        }

        private void BuildStandBanners(
            Transform stand, Bounds pitchApron, float cellSize,
            NationalTeam nationA, NationalTeam nationB,
            bool facesPositiveZ, bool swapTeams)
        {
            // A stand with no apron renderer gets no banners, but the goal banners are still
            // built.
            if (!TryPartBounds(stand, ApronName, out Bounds apron)) { return; }
            const float pitchGap = 0.035f;
            // The width is capped at 4.25 cells or 24.5% of the apron. For a 20-unit apron and
            // cellSize 1 that is min(4.25, 4.9) = 4.25.
            float width = Mathf.Min(4.25f * cellSize, apron.size.x * 0.245f);
            float height = BannerHeight * cellSize;
            // This z is provisional, because Remount replaces both z and y.
            float z = facesPositiveZ ? pitchApron.min.z + pitchGap * cellSize : pitchApron.max.z - pitchGap * cellSize;
            float y = pitchApron.max.y + height * 0.5f + ApronClearance * cellSize;
            for (int i = 0; i < BannersPerStand; i++)
            {
                // The odd index XOR swapTeams selects nationB. For i = 0, 1, 2 without a swap this
                // gives A, B, A.
                NationalTeam team = ((i & 1) == 1) ^ swapTeams ? nationB : nationA;
                // The centre banner sits on the apron centre and the outer two sit 29% of the
                // apron width to either side.
                float x = apron.center.x + apron.size.x * HorizontalPositions[i];
                BuildBanner(team, new Vector3(x, y, z), width, height, facesPositiveZ ? Quaternion.Euler(0f, 180f, 0f) : Quaternion.identity);
            }
        }

        private void BuildGoalBanners(Bounds pitchApron, float cellSize, NationalTeam nationA, NationalTeam nationB)
        {
            // Goal banners hang along the z edges, so their width is limited by the pitch depth
            // instead of the stand apron.
            float width = Mathf.Min(4.25f * cellSize, pitchApron.size.z * 0.25f);
            for (int side = 0; side < 2; side++)
            {
                for (int row = 0; row < 2; row++)
                {
                    // side == row gives A at (0,0) and (1,1) and B at the other two, so the teams
                    // alternate diagonally across the two ends.
                    NationalTeam team = side == row ? nationA : nationB;
                    float x = side == 0 ? pitchApron.min.x : pitchApron.max.x;
                    // The rows are set 34% of the pitch depth either side of centre.
                    float z = pitchApron.center.z + (row == 0 ? -1f : 1f) * pitchApron.size.z * 0.34f;
                    BuildBanner(
                        team,
                        new Vector3(x, pitchApron.max.y, z),
                        width,
                        BannerHeight * cellSize,
                        Quaternion.Euler(0f, side == 0 ? -90f : 90f, 0f));
                }
            }
        }

        private void BuildBanner(NationalTeam team, Vector3 position, float width, float height, Quaternion rotation)
        {
            // Ten banners are built while each slogan table has ten entries. NextSlogan throws if
            // a nation's table runs out, which the shared set can cause through case-insensitive
            // duplicates.
            string slogan = NextSlogan(team);
            TeamKit kit = NationalTeams.HomeKit(team);
            Color background = BannerColor(kit);
            Color ink = ContrastInk(background, kit.Trim);
            // The object name includes the slogan, so sibling names stay distinct.
            var banner = new GameObject($"Banner_{team}_{slogan}").transform;
            banner.SetParent(_root, false);
            banner.SetPositionAndRotation(position, rotation);

            // Plaque thickness is 14% of the banner height, so a 0.78-unit banner is about 0.109
            // thick.
            float depth = height * 0.14f;
            Material bannerMaterial = Track(MaterialFactory.Lit(background));
            CreatePlaque(banner, new Vector2(width, height), depth, bannerMaterial);

            var canvasObject = new GameObject("SloganCanvas", typeof(RectTransform), typeof(Canvas));
            canvasObject.transform.SetParent(banner, false);
            var canvasRect = (RectTransform)canvasObject.transform;
            // The canvas sits 1% of the height beyond the plaque's -z surface so the text does not
            // share a plane with the mesh.
            canvasRect.localPosition = new Vector3(0f, 0f, -depth - height * 0.01f);
            canvasRect.localRotation = Quaternion.identity;
            const float pixelsPerWorldUnit = 180f;
            // 180 canvas units span the banner height. For a height of 0.78 and a width of 4.25,
            // the scale is about 0.00433 and the canvas is about 981 units wide.
            float scale = height / pixelsPerWorldUnit;
            canvasRect.sizeDelta = new Vector2(width / scale, pixelsPerWorldUnit);
            canvasRect.localScale = Vector3.one * scale;
            Canvas canvas = canvasObject.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.WorldSpace;
            canvas.overrideSorting = true;
            // overrideSorting lets this canvas keep its own sorting order instead of taking the
            // order from a parent canvas.
            canvas.sortingOrder = 20;
            // Configure immediately sets the canvas state, and LateUpdate keeps it current
            // afterwards.
            banner.gameObject.AddComponent<StadiumBannerFacingVisibility>().Configure(canvas);

            var textObject = new GameObject("Slogan", typeof(RectTransform), typeof(CanvasRenderer), typeof(Text));
            textObject.transform.SetParent(canvasRect, false);
            var textRect = (RectTransform)textObject.transform;
            textRect.anchorMin = Vector2.zero;
            textRect.anchorMax = Vector2.one;
            // The text is padded 28 canvas units left and right and 14 top and bottom inside the
            // 180-unit-tall canvas.
            textRect.offsetMin = new Vector2(28f, 14f);
            textRect.offsetMax = new Vector2(-28f, -14f);
            Text text = textObject.GetComponent<Text>();
            text.text = slogan;
            text.font = UiSupport.FontFor(slogan, true);
            text.fontSize = 112;
            // Best fit shrinks long slogans from 112 down to 54. Text that still does not fit is
            // wrapped and then truncated vertically.
            text.resizeTextForBestFit = true;
            text.resizeTextMinSize = 54;
            text.resizeTextMaxSize = 112;
            text.alignment = TextAnchor.MiddleCenter;
            text.color = ink;
            text.horizontalOverflow = HorizontalWrapMode.Wrap;
            text.verticalOverflow = VerticalWrapMode.Truncate;
            text.raycastTarget = false;
            // Adds the relief layers each time the Text regenerates its mesh.
            textObject.AddComponent<StadiumBannerRelief>();
        }

        /// <summary>
        /// Builds a rounded rectangle with a bevelled front and back. It uses five rings of 16
        /// vertices plus two fan centres, for 82 vertices in total.
        /// </summary>
        private void CreatePlaque(Transform parent, Vector2 size, float depth, Material material)
        {
            // For a height of 0.78, the corner radius is 0.078 and the bevel is about 0.035.
            float corner = size.y * 0.10f;
            float bevel = size.y * 0.045f;
            // Ring 0 is the inset front edge, rings 1 and 2 are the full-size sides, and rings 3
            // and 4 step inward to the back. The 0.293 factor is 1 − 0.7071, matching ring 3's 45°
            // normal.
            float[] insets = { bevel, 0f, 0f, bevel * 0.293f, bevel };
            float[] depths = { 0f, -bevel, -depth + bevel, -depth + bevel * 0.293f, -depth };
            // The z component of each ring's normal; the remaining length goes to the outward xy
            // direction.
            float[] normalZ = { 1f, 0f, 0f, -0.7071f, -1f };
            Vector3[] vertices = new Vector3[16 * insets.Length + 2];
            Vector3[] normals = new Vector3[vertices.Length];
            Vector2[] uvs = new Vector2[vertices.Length];
            var triangles = new List<int>();

            for (int ring = 0; ring < insets.Length; ring++)
            {
                for (int quadrant = 0; quadrant < 4; quadrant++)
                {
                    for (int step = 0; step <= 3; step++)
                    {
                        // Each quadrant runs from 0 to 90° in 30° steps. Step 3 of one quadrant
                        // and step 0 of the next share an angle but have different corner centres,
                        // so together they bound a straight edge.
                        float angle = (quadrant + step / 3f) * Mathf.PI * 0.5f;
                        Vector2 dir = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
                        // Quadrants 0 to 3 are the top-right, top-left, bottom-left and
                        // bottom-right corners in that order.
                        float signX = quadrant is 0 or 3 ? 1f : -1f;
                        float signZ = quadrant < 2 ? 1f : -1f;
                        // The corner centre is offset by the radius minus the ring's inset. A ring
                        // with zero inset reaches the full rectangle edge.
                        Vector2 point = new Vector2(signX * (size.x * 0.5f - corner), signZ * (size.y * 0.5f - corner)) + dir * (corner - insets[ring]);
                        int index = ring * 16 + quadrant * 4 + step;
                        vertices[index] = new Vector3(point.x, point.y, depths[ring]);
                        float sideMagnitude = Mathf.Sqrt(1f - normalZ[ring] * normalZ[ring]);
                        normals[index] = new Vector3(dir.x * sideMagnitude, dir.y * sideMagnitude, normalZ[ring]);
                        // UVs map the plaque's xy extent onto 0–1 in a flat projection.
                        uvs[index] = new Vector2(point.x / size.x + 0.5f, point.y / size.y + 0.5f);
                    }
                }
            }

            // Each pair of adjacent rings is joined by 16 quads, two triangles each, wrapping from
            // vertex 15 back to vertex 0.
            for (int ring = 0; ring < insets.Length - 1; ring++)
            {
                for (int i = 0; i < 16; i++)
                {
                    int a = ring * 16 + i;
                    int b = ring * 16 + (i + 1) % 16;
                    triangles.AddRange(new[] { a, a + 16, b, b, a + 16, b + 16 });
                }
            }

            // Ring 4 is the back edge. The fan to a centre vertex closes the back, and its winding
            // is reversed from the front fan.
            int backOuter = 16 * (insets.Length - 1);
            int backCentre = vertices.Length - 2;
            vertices[backCentre] = new Vector3(0f, 0f, -depth);
            normals[backCentre] = Vector3.back;
            uvs[backCentre] = new Vector2(0.5f, 0.5f);
            for (int i = 0; i < 16; i++)
            {
                triangles.AddRange(new[] { backCentre, backOuter + (i + 1) % 16, backOuter + i });
            }

            int faceCentre = vertices.Length - 1;
            vertices[faceCentre] = Vector3.zero;
            normals[faceCentre] = Vector3.forward;
            uvs[faceCentre] = new Vector2(0.5f, 0.5f);
            for (int i = 0; i < 16; i++)
            {
                // The front fan uses ring 0's vertices directly, which already have +z normals.
                triangles.AddRange(new[] { faceCentre, i, (i + 1) % 16 });
            }

            var mesh = new Mesh { name = "SoftBannerPlaque" };
            mesh.vertices = vertices;
            mesh.normals = normals;
            mesh.uv = uvs;
            mesh.SetTriangles(triangles, 0);
            mesh.RecalculateBounds();
            // Registered here so ClearGeneratedContent destroys the mesh.
            _meshes.Add(mesh);

            var face = new GameObject("Face");
            face.transform.SetParent(parent, false);
            face.AddComponent<MeshFilter>().sharedMesh = mesh;
            Renderer renderer = face.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = material;
            renderer.shadowCastingMode = ShadowCastingMode.On;
            renderer.receiveShadows = true;
        }

        /// <summary>
        /// Returns its argument after recording it for later destruction.
        /// </summary>
        private Material Track(Material material)
        {
            _materials.Add(material);
            return material;
        }

        private void OnDestroy()
        {
            ClearGeneratedContent();
        }

        /// <summary>
        /// Also clears the slogan set, so every Rebuild starts with all slogans available.
        /// </summary>
        private void ClearGeneratedContent()
        {
            _usedSlogans.Clear();
            if (_root == null) { _root = transform.Find(RootName); }
            if (_root != null)
            {
                // Destroy is deferred and only works in play mode. In the editor outside play
                // mode, DestroyImmediate is used instead.
                if (Application.isPlaying) { Destroy(_root.gameObject); }
                else { DestroyImmediate(_root.gameObject); }
                _root = null;
            }
            foreach (Material material in _materials)
            {
                if (material == null) { continue; }
                if (Application.isPlaying) { Destroy(material); }
                else { DestroyImmediate(material); }
            }
            _materials.Clear();
            foreach (Mesh mesh in _meshes)
            {
                if (mesh == null) { continue; }
                if (Application.isPlaying) { Destroy(mesh); }
                else { DestroyImmediate(mesh); }
            }
            _meshes.Clear();
        }

        /// <summary>
        /// Includes inactive renderers. The result is the world-space union of the bounds of every
        /// renderer whose name starts with partName.
        /// </summary>
        private static bool TryPartBounds(Transform stand, string partName, out Bounds bounds)
        {
            bounds = default;
            bool found = false;
            foreach (Renderer renderer in stand.GetComponentsInChildren<Renderer>(true))
            {
                if (!renderer.name.StartsWith(partName)) { continue; }
                if (found) { bounds.Encapsulate(renderer.bounds); }
                else { bounds = renderer.bounds; found = true; }
            }
            return found;
        }

        private static Color BannerColor(TeamKit kit)
        {
            Color color = kit.InterfaceColor;
            // A near-white colour with luminance above 0.86 is tinted 12% toward the trim so the
            // banner does not read as plain white.
            return Luminance(color) > 0.86f ? Color.Lerp(color, kit.Trim, 0.12f) : color;
        }

        /// <summary>
        /// A dark background gets white ink. Otherwise a dark accent, with luminance under 0.42, is
        /// used as the ink. A light accent would not contrast, so near-black is used instead. For
        /// example, a white background with a pure red trim (luminance 0.299) gives red ink.
        /// </summary>
        private static Color ContrastInk(Color background, Color nationalAccent)
        {
            if (Luminance(background) < 0.52f) { return Color.white; }
            return Luminance(nationalAccent) >= 0.42f ? new Color(0.035f, 0.045f, 0.07f) : nationalAccent;
        }

        /// <summary>
        /// These are the Rec. 601 luma weights.
        /// </summary>
        private static float Luminance(Color color) => color.r * 0.299f + color.g * 0.587f + color.b * 0.114f;

        private string NextSlogan(NationalTeam team)
        {
            foreach (string slogan in Slogans(team))
            {
                // HashSet.Add returns false for a slogan that is already used, so the first unused
                // entry in table order wins.
                if (_usedSlogans.Add(slogan)) { return slogan; }
            }
            throw new InvalidOperationException("The banner layout exceeds the available unique team slogans.");
        }

        /// <summary>
        /// A new array is built on every call. Teams without their own case fall back to the
        /// generic English list.
        /// </summary>
        private static string[] Slogans(NationalTeam team) => team switch
        {
            NationalTeam.Italy => new[]
            {
                "FORZA AZZURRI", "FINO ALLA FINE", "CUORE AZZURRO", "FORZA ITALIA",
                "SEMPRE CON VOI", "UNITI PER L'ITALIA", "AVANTI AZZURRI", "PASSIONE AZZURRA",
                "UN SOLO CUORE", "ITALIA NEL CUORE"
            },
            NationalTeam.England => new[]
            {
                "COME ON ENGLAND", "THREE LIONS", "ENGLAND TILL I DIE", "ROAR FOR ENGLAND",
                "OUR TEAM OUR PRIDE", "LIONS NEVER QUIT", "ENGLAND ALL THE WAY", "ONE TEAM ONE DREAM",
                "HEART OF A LION", "FOREVER ENGLAND"
            },
            NationalTeam.Norway => new[]
            {
                "HEIA NORGE", "ALT FOR NORGE", "KOM IGJEN NORGE", "SAMMEN FOR NORGE",
                "RØDT HVITT OG BLÅTT", "VI STÅR SAMMEN", "HELE NORGE HEIER", "NORGE I HJERTET",
                "FULL FART NORGE", "VI GIR ALT"
            },
            NationalTeam.Spain => new[]
            {
                "¡VAMOS ESPAÑA!", "LA ROJA", "A POR ELLOS", "FUERZA ESPAÑA",
                "SIEMPRE CON LA ROJA", "UNIDOS POR ESPAÑA", "ORGULLO ROJO", "ESPAÑA EN EL CORAZÓN",
                "JUNTOS HASTA EL FINAL", "PASIÓN POR LA ROJA"
            },
            NationalTeam.Poland => new[]
            {
                "BIAŁO-CZERWONI", "DO BOJU POLSKO", "ŁĄCZY NAS PIŁKA", "POLSKA GOLA!",
                "ZAWSZE Z WAMI", "CAŁA POLSKA KIBICUJE", "SERCE DLA POLSKI", "RAZEM PO ZWYCIĘSTWO",
                "GRAMY DO KOŃCA", "ORŁY DO BOJU"
            },
            NationalTeam.Argentina => new[]
            {
                "¡VAMOS ARGENTINA!", "ALBICELESTE", "DALE CAMPEÓN", "VAMOS LA SELECCIÓN",
                "ARGENTINA MI PASIÓN", "SIEMPRE ALBICELESTE", "JUNTOS POR LA GLORIA", "CELESTE Y BLANCO",
                "MI CORAZÓN ARGENTINO", "DALE ARGENTINA"
            },
            NationalTeam.France => new[]
            {
                "ALLEZ LES BLEUS", "FIERS D'ÊTRE BLEUS", "TOUS ENSEMBLE", "VIVE LES BLEUS",
                "LE CŒUR EST BLEU", "UNIS POUR LA FRANCE", "LA FORCE DES BLEUS", "TOUJOURS AVEC VOUS",
                "LA FRANCE Y CROIT", "EN AVANT LES BLEUS"
            },
            NationalTeam.Morocco => new[]
            {
                "DIMA MAGHRIB", "SIR SIR SIR", "AL MAGHRIB", "LIONS DE L'ATLAS",
                "TOUS AVEC LE MAROC", "FIERS DU MAROC", "ALLEZ LE MAROC", "UNIS POUR LE MAROC",
                "MAROC EN FORCE", "YALLAH MAGHRIB"
            },
            NationalTeam.Belgium => new[]
            {
                "ALLEZ LES DIABLES", "KOM OP BELGIË", "TOUS ENSEMBLE", "RODE DUIVELS",
                "BELGIË VOORUIT", "UNIS POUR LA BELGIQUE", "SAMEN VOOR BELGIË", "DIABLES DANS LE CŒUR",
                "TOUJOURS LES DIABLES", "HEEL BELGIË JUICHT"
            },
            NationalTeam.Switzerland => new[]
            {
                "HOPP SCHWIIZ", "FORZA SVIZZERA", "ALLEZ LA SUISSE", "ZÄME FÜR D'SCHWIIZ",
                "TOUS AVEC LA SUISSE", "SEMPRE CON LA SVIZZERA", "SCHWIIZ IM HERZ", "HOPP NATI",
                "UNIS POUR LA SUISSE", "AVANTI SVIZZERA"
            },
            NationalTeam.Brazil => new[]
            {
                "VAI BRASIL", "RUMO AO HEXA", "EU SOU BRASILEIRO", "PRA CIMA BRASIL",
                "JUNTOS PELA SELEÇÃO", "CORAÇÃO VERDE E AMARELO", "VAMOS CANARINHO", "BRASIL ATÉ O FIM",
                "ORGULHO DE SER BRASIL", "FORÇA SELEÇÃO"
            },
            NationalTeam.Portugal => new[]
            {
                "FORÇA PORTUGAL", "VAMOS PORTUGAL", "TODOS POR PORTUGAL", "PORTUGAL NO CORAÇÃO",
                "UNIDOS PELA SELEÇÃO", "ATÉ AO FIM", "ORGULHO PORTUGUÊS", "SEMPRE CONTIGO",
                "AVANÇA PORTUGAL", "UMA EQUIPA UM SONHO"
            },
            NationalTeam.Netherlands => new[]
            {
                "HUP HOLLAND HUP", "WIJ ZIJN ORANJE", "KOM OP ORANJE", "SAMEN VOOR ORANJE",
                "HEEL HOLLAND JUICHT", "ORANJE IN ONS HART", "VOORUIT NEDERLAND", "ALTIJD ACHTER ORANJE",
                "EEN TEAM EEN DROOM", "ORANJE TOT HET EINDE"
            },
            NationalTeam.Mexico => new[]
            {
                "¡VAMOS MÉXICO!", "SÍ SE PUEDE", "MÉXICO LINDO", "FUERZA TRICOLOR",
                "CON TODO MÉXICO", "SIEMPRE CON EL TRI", "MÉXICO EN EL CORAZÓN", "ORGULLO MEXICANO",
                "JUNTOS POR MÉXICO", "DALE TRI"
            },
            _ => new[]
            {
                "GO TEAM", "PLAY TO WIN", "TOGETHER", "GIVE IT YOUR ALL",
                "OUR COLOURS OUR PRIDE", "UNTIL THE FINAL WHISTLE", "STAND TOGETHER", "BELIEVE IN THE TEAM",
                "ONWARDS TO VICTORY", "HEART AND SOUL"
            }
        };
    }

    /// <summary>Shows the slogan only while the main camera is in front of the banner face.</summary>
    [DisallowMultipleComponent]
    public sealed class StadiumBannerFacingVisibility : MonoBehaviour
    {
        private Canvas _canvas;

        public void Configure(Canvas canvas)
        {
            _canvas = canvas;
            Refresh();
        }

        /// <summary>
        /// This runs every frame after the camera has moved, so visibility follows the current
        /// view.
        /// </summary>
        private void LateUpdate() => Refresh();

        private void Refresh()
        {
            if (_canvas == null) { return; }
            Camera viewer = Camera.main;
            if (viewer == null)
            {
                // With no camera tagged as main, the slogan stays hidden.
                _canvas.enabled = false;
                return;
            }
            Vector3 toViewer = viewer.transform.position - transform.position;
            // The canvas is shown only when the camera lies on the banner's -z side, the side the
            // canvas was placed on.
            _canvas.enabled = Vector3.Dot(toViewer, -transform.forward) > 0f;
        }
    }

    /// <summary>
    /// Gives the rendered text a narrow dark edge and depth overhang, avoiding a second
    /// canvas or any per-frame work.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class StadiumBannerRelief : BaseMeshEffect
    {
        private readonly List<UIVertex> _source = new List<UIVertex>();
        private readonly List<UIVertex> _relief = new List<UIVertex>();

        /// <summary>
        /// Replaces the text mesh with six copies of its triangle stream, so the vertex count grows
        /// sixfold and stays a multiple of three.
        /// </summary>
        public override void ModifyMesh(VertexHelper helper)
        {
            if (!IsActive() || helper.currentVertCount == 0) { return; }
            _source.Clear();
            _relief.Clear();
            helper.GetUIVertexStream(_source);

            // Layer 0 is the drop shadow. Layers 1 to 5 get depth 0, 0.25, 0.5, 0.75 and 1, and
            // are drawn in that order so each later layer covers the ones before it.
            for (int layer = 0; layer <= 5; layer++)
            {
                bool shadow = layer == 0;
                float depth = Mathf.Max(0, layer - 1) / 4f;
                foreach (UIVertex source in _source)
                {
                    UIVertex vertex = source;
                    Color color = source.color;
                    if (shadow)
                    {
                        // The shadow is offset 1.5 right and 1.8 down in canvas units and drawn
                        // near-black at 24% of the glyph alpha.
                        vertex.position += new Vector3(1.5f, -1.8f, 0f);
                        vertex.color = new Color(0.020f, 0.025f, 0.030f, color.a * 0.24f);
                    }
                    else
                    {
                        // Depth 0 gives an offset of (0.5, −0.5, −1) and depth 1 gives (0, 0, −5).
                        // The last layer therefore has no xy shift and full colour, while earlier
                        // ones start at 62% brightness.
                        vertex.position += new Vector3(0.5f * (1f - depth), -0.5f * (1f - depth), -1f - 4f * depth);
                        Color shaded = new Color(color.r * 0.62f, color.g * 0.62f, color.b * 0.62f, color.a);
                        vertex.color = Color.Lerp(shaded, color, depth);
                    }
                    _relief.Add(vertex);
                }
            }
            // The original vertices are discarded. Only the layered stream is emitted, and it
            // already includes an unshifted full-colour copy.
            helper.Clear();
            helper.AddUIVertexTriangleStream(_relief);
        }
    }
}
