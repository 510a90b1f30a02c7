using System.Collections.Generic;
using CharacterCreator;
using UnityEngine;
using UnityEngine.Audio;

namespace Example
{
    /// <summary>
    /// The project's data assets, made in code: game settings (levels, hats, default character),
    /// the character creator's options, and blank placeholder meshes, materials and sprites.
    /// </summary>
    public static class Assets
    {
        public static GameSettings Settings;
        public static CharacterOptions Options;
        public static HatSO[] Hats;
        /// <summary>The game's audio mixer (GameManager and the settings menus share it).</summary>
        public static AudioMixer Mixer;

        static Dictionary<string, Mesh> meshes = new Dictionary<string, Mesh>();
        static Dictionary<string, Material> materials = new Dictionary<string, Material>();
        static Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();

        /// <summary>Makes a fresh set of assets (call after Host.Reset, which destroys the old prefabs).</summary>
        public static void Create()
        {
            meshes.Clear();
            materials.Clear();
            sprites.Clear();

            Mixer = new AudioMixer();
            Mixer.name = "Mixer";
            Options = MakeOptions();
            Hats = new[]
            {
                MakeHat("Top Hat", new Vector3(0, 0.15f, 0), false),
                MakeHat("Party Hat", new Vector3(0, 0.1f, 0), true),
            };

            Settings = ScriptableObject.CreateInstance<GameSettings>();
            Settings.name = "GameSettings";
            Settings.levels = new[]
            {
                new LevelInfo { displayName = "Forest Path", loadName = "level1", act = 1 },
                new LevelInfo { displayName = "Old Grove", loadName = "level2", act = 1 },
                new LevelInfo { displayName = "The End", loadName = "end", act = 2 },
                new LevelInfo { displayName = "Afterlife", loadName = "afterlife", act = 2 },
            };
            Settings.hats = Hats;
            Settings.defaultChara = DefaultChara();
        }

        public static Mesh Mesh(string name) => Named(meshes, name, () => new Mesh());

        public static Material Material(string name) => Named(materials, name, () => new Material(Shader.Find("Universal Render Pipeline/Lit")));

        // A blank placeholder (the stand-in's Sprite holds no image data).
        public static Sprite Sprite(string name) => Named(sprites, name, () => new Sprite());

        /// <summary>The placeholder asset of that name, made on first use.</summary>
        static T Named<T>(Dictionary<string, T> cache, string name, System.Func<T> make) where T : UnityEngine.Object
        {
            if (!cache.TryGetValue(name, out T asset))
            {
                asset = make();
                asset.name = name;
                cache[name] = asset;
            }
            return asset;
        }

        /// <summary>
        /// The humanoid avatar of a character rig: the rest pose of every bone under the armature,
        /// as the imported model's skeleton description holds it.
        /// </summary>
        public static Avatar Avatar(Transform armature)
        {
            var bones = new List<SkeletonBone>();
            foreach (Transform t in armature.GetComponentsInChildren<Transform>())
            {
                bones.Add(new SkeletonBone { name = t.name, position = t.localPosition, rotation = t.localRotation, scale = t.localScale });
            }
            var avatar = new Avatar();
            avatar.name = armature.name + " Avatar";
            avatar.humanDescription = new HumanDescription { skeleton = bones.ToArray() };
            return avatar;
        }

        // ---- hats ----

        static HatSO MakeHat(string name, Vector3 cutoff, bool hideNose)
        {
            var hat = ScriptableObject.CreateInstance<HatSO>();
            hat.name = name;
            hat.itemName = name;
            hat.icon = Sprite(name + " icon");
            hat.hairCutoffPoint = cutoff;
            hat.hairCutoffNormal = Vector3.up;
            hat.hideNose = hideNose;

            // The model shown above the player during the item close-up.
            var get = MeshObject(name + " (get)", name, name);
            Host.MakePrefab(get);
            hat.getPrefab = get;

            // The worn hat: a full model and two halves that show when it breaks.
            var root = new GameObject(name);
            var h = root.AddComponent<Hat>();
            h.hatSO = hat;
            h.fullModel = MeshObject("Full", name, name).transform;
            h.fullModel.SetParent(root.transform, false);
            h.leftHalf = MeshObject("Left Half", name + " left", name).transform;
            h.leftHalf.SetParent(root.transform, false);
            h.leftHalf.gameObject.SetActive(false);
            h.rightHalf = MeshObject("Right Half", name + " right", name).transform;
            h.rightHalf.SetParent(root.transform, false);
            h.rightHalf.gameObject.SetActive(false);
            h.aud = root.AddComponent<AudioSource>();
            h.aud.clip = new AudioClip { name = name + " break" };
            // What a hat thief's trigger notices.
            var trigger = root.AddComponent<SphereCollider>();
            trigger.isTrigger = true;
            Host.MakePrefab(root);
            hat.prefab = h;
            return hat;
        }

        static GameObject MeshObject(string name, string mesh, string material)
        {
            var go = new GameObject(name);
            go.AddComponent<MeshFilter>().sharedMesh = Mesh(mesh);
            go.AddComponent<MeshRenderer>().sharedMaterial = Material(material);
            return go;
        }

        // ---- character options ----

        // Names of the bones the character's skeleton has (see Characters.Build); the first five are
        // the reference bones in CharaBoneOption order.
        public static readonly string[] BoneNames = { "Head", "LeftHand", "RightHand", "LeftFoot", "RightFoot", "Hips", "Spine" };

        static readonly string[] hairColors = { "Brown", "Blonde", "Black" };

        static CharacterOptions MakeOptions()
        {
            var o = ScriptableObject.CreateInstance<CharacterOptions>();
            o.name = "CharacterOptions";
            o.skinMaterialOptions = new[]
            {
                new SkinOption { icon = Sprite("skin light"), material = Material("skin light"), showInCreator = true },
                new SkinOption { icon = Sprite("skin medium"), material = Material("skin medium"), showInCreator = true },
                new SkinOption { icon = Sprite("skin dark"), material = Material("skin dark"), showInCreator = true },
            };
            o.posterSkinOptions = new[] { new Color(1f, 0.85f, 0.7f), new Color(0.8f, 0.6f, 0.45f), new Color(0.45f, 0.3f, 0.2f) };
            o.posterHairOptions = new[] { new Color(0.4f, 0.25f, 0.1f), new Color(0.95f, 0.85f, 0.4f), new Color(0.1f, 0.1f, 0.1f) };

            MaterialOption[] hairMats = Mats("hair", hairColors);

            // Hair: the short cut is a rigid mesh on the head bone with a variant for under a hat.
            var shortHatHair = Option(CharacterMeshOptionType.Hair, "Short Hair (hat)", unskinned: true, mats: hairMats);
            shortHatHair.showInCreator = false;
            var shortHair = Option(CharacterMeshOptionType.Hair, "Short Hair", unskinned: true, mats: hairMats, poster: true, posterOrder: 3);
            shortHair.hatDefault = shortHatHair;
            var longHair = Option(CharacterMeshOptionType.Hair, "Long Hair", mats: hairMats, poster: true, posterOrder: 3);
            var bald = Option(CharacterMeshOptionType.Hair, "Bald", noMesh: true);

            // Iris: a mesh the eyes require; its option type only shows its materials.
            var iris = Option(CharacterMeshOptionType.Iris, "Iris", mats: Mats("iris", "Plain", "Starry"));
            var irisSymbol = Option(CharacterMeshOptionType.Iris, "Iris (symbolic)", noMesh: true);
            irisSymbol.symbolic = true;
            // Round eyes hold the iris two levels down (Round Eyes > Eye Whites > Iris, Lashes);
            // goggles disallow the lashes.
            var lashes = Option(CharacterMeshOptionType.Eyes, "Lashes");
            var eyeWhites = Option(CharacterMeshOptionType.Eyes, "Eye Whites");
            eyeWhites.requiredOtherMeshes = new[] { iris, lashes };
            var goggles = Option(CharacterMeshOptionType.Accessory, "Goggles");
            goggles.disallowedOtherMeshes = new[] { lashes };
            var roundEyes = Option(CharacterMeshOptionType.Eyes, "Round Eyes", poster: true, posterOrder: 2);
            roundEyes.requiredOtherMeshes = new[] { eyeWhites };
            var sleepyEyes = Option(CharacterMeshOptionType.Eyes, "Sleepy Eyes", poster: true, posterOrder: 2);
            sleepyEyes.requiredOtherMeshes = new[] { iris };

            // Body: three material rows (shirt, trousers, shoes).
            var shirt = Option(CharacterMeshOptionType.Body, "Shirt", mats: Mats("shirt", "Red", "Green", "Blue"), poster: true, posterOrder: 1);
            shirt.materialOptions2 = Mats("trousers", "Brown", "Grey");
            shirt.materialOptions3 = Mats("shoes", "Black", "White");
            var overalls = Option(CharacterMeshOptionType.Body, "Overalls", mats: Mats("overalls", "Denim", "Green"), poster: true, posterOrder: 1);
            overalls.materialOptions2 = Mats("undershirt", "White", "Red");
            overalls.materialOptions3 = Mats("boots", "Brown", "Black");
            // The third shoe colour can be picked but is not allowed (its button falls away).
            overalls.materialOptions3[1].allowed = false;

            var options = new GenericDictionary<CharacterMeshOptionType, CharacterMeshOption[]>();
            options.Add(CharacterMeshOptionType.Hair, new[] { shortHair, longHair, bald });
            options.Add(CharacterMeshOptionType.Head, new[]
            {
                Option(CharacterMeshOptionType.Head, "Round Head", skin: true, poster: true),
                Option(CharacterMeshOptionType.Head, "Square Head", skin: true, poster: true),
            });
            options.Add(CharacterMeshOptionType.FacialHair, new[]
            {
                Option(CharacterMeshOptionType.FacialHair, "No Beard", noMesh: true),
                Option(CharacterMeshOptionType.FacialHair, "Beard", mats: hairMats, poster: true, posterOrder: 4),
                Option(CharacterMeshOptionType.FacialHair, "Moustache", mats: hairMats, poster: true, posterOrder: 4),
            });
            options.Add(CharacterMeshOptionType.Accessory, new[]
            {
                Option(CharacterMeshOptionType.Accessory, "No Accessory", noMesh: true),
                Option(CharacterMeshOptionType.Accessory, "Glasses", mats: Mats("glasses", "Black"), poster: true, posterOrder: 5),
                goggles,
            });
            options.Add(CharacterMeshOptionType.Body, new[] { shirt, overalls });
            options.Add(CharacterMeshOptionType.Eyes, new[] { roundEyes, sleepyEyes });
            options.Add(CharacterMeshOptionType.Iris, new[] { irisSymbol });
            options.Add(CharacterMeshOptionType.Mouth, new[]
            {
                Option(CharacterMeshOptionType.Mouth, "Mouth", mats: Mats("mouth", "Smile", "Grin", "Frown"), poster: true, posterOrder: 2),
            });
            options.Add(CharacterMeshOptionType.Nose, new[]
            {
                Option(CharacterMeshOptionType.Nose, "Button Nose", skin: true),
                Option(CharacterMeshOptionType.Nose, "Long Nose", skin: true),
            });
            options.Add(CharacterMeshOptionType.Ears, new[] { Option(CharacterMeshOptionType.Ears, "Ears", skin: true) });
            options.Add(CharacterMeshOptionType.ArmsAndLegs, new[] { Option(CharacterMeshOptionType.ArmsAndLegs, "Arms and Legs", skin: true) });
            o.options = options;
            return o;
        }

        static MaterialOption[] Mats(string prefix, params string[] names)
        {
            var mats = new MaterialOption[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                mats[i] = new MaterialOption { icon = Sprite(prefix + " " + names[i]), material = Material(prefix + " " + names[i]), allowed = true };
            }
            return mats;
        }

        /// <summary>
        /// One option: a skinned mesh prefab (with one material slot per material row), or a rigid
        /// mesh on the head bone (unskinned), or nothing (noMesh).
        /// </summary>
        static CharacterMeshOption Option(CharacterMeshOptionType type, string name, bool skin = false, bool unskinned = false,
            bool noMesh = false, MaterialOption[] mats = null, bool poster = false, int posterOrder = 0)
        {
            var o = ScriptableObject.CreateInstance<CharacterMeshOption>();
            o.name = name;
            o.optionType = type;
            o.skin = skin;
            o.Icon = Sprite(name + " icon");
            o.materialOptions = mats ?? new MaterialOption[0];
            o.materialOptions2 = new MaterialOption[0];
            o.materialOptions3 = new MaterialOption[0];
            o.requiredOtherMeshes = new CharacterMeshOption[0];
            o.disallowedOtherMeshes = new CharacterMeshOption[0];
            o.posterElements = poster
                ? new[] { new PosterElement { sprite = Sprite("poster " + name), sortingOrder = posterOrder, matIndex = -1 } }
                : new PosterElement[0];

            Material first = o.materialOptions.Length > 0 ? o.materialOptions[0].material : Material("skin light");
            if (noMesh)
            {
                return o;
            }
            if (unskinned)
            {
                var go = MeshObject(name, name, first.name);
                Host.MakePrefab(go);
                o.mesh = null;
                o.unskinnedMesh = go.GetComponent<MeshRenderer>();
                o.unskinnedBoneOption = CharaBoneOption.Head;
                return o;
            }

            // A skinned mesh prefab with its own copy of the bones it is weighted to; the character
            // maps them by name onto its skeleton.
            var root = new GameObject(name);
            var bone = new GameObject("Spine").transform;
            bone.SetParent(root.transform, false);
            var smr = root.AddComponent<SkinnedMeshRenderer>();
            smr.sharedMesh = Mesh(name);
            smr.bones = new[] { bone };
            // Body meshes have three material slots (one per material row), the others one.
            int slots = type == CharacterMeshOptionType.Body ? 3 : 1;
            var slotMats = new Material[slots];
            for (int i = 0; i < slots; i++) slotMats[i] = first;
            smr.sharedMaterials = slotMats;
            Host.MakePrefab(root);
            o.mesh = smr;
            return o;
        }

        /// <summary>The default look: the first option of each type with its first materials.</summary>
        static SerializeableChosenOptions DefaultChara()
        {
            var list = new List<SerializeableChosenOption>();
            foreach (var pair in Options.options)
            {
                CharacterMeshOption o = pair.Value[0];
                if (o.symbolic)
                {
                    // A symbolic type stores the materials of the real mesh of its type (the iris).
                    list.Add(new SerializeableChosenOption(0, 0, -1, -1, pair.Key));
                    continue;
                }
                bool hasMesh = o.mesh != null || o.unskinnedMesh != null;
                int m1 = !o.skin && hasMesh && o.materialOptions.Length > 0 ? 0 : -1;
                int m2 = !o.skin && o.mesh != null && o.materialOptions2.Length > 0 ? 0 : -1;
                int m3 = !o.skin && o.mesh != null && o.materialOptions3.Length > 0 ? 0 : -1;
                list.Add(new SerializeableChosenOption(0, m1, m2, m3, pair.Key));
            }
            return new SerializeableChosenOptions(list, 0, Color.blue);
        }
    }
}
