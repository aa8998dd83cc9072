// The start: loads the scene as the Unity scene holds it, then runs the frames of each command read (see README).
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TMPro;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Load must run before Run or Screen, as both read the fields it sets.
/// </summary>
static class Example
{
    // Assets, made once: ItemReference keeps the items of its first instance.
    internal static readonly Weapon weapon = new Weapon { name = "Weapon" };
    /// <summary>
    /// Syringes stack to at most 3, which the inventory tests count on.
    /// </summary>
    internal static readonly Syringe syringe = new Syringe { name = "Syringe", maxAmount = 3 };

    static ConnectionManager connectionManager;
    static GameObject connectionCanvas;
    static TMP_Text codeText, healthText;

    /// <summary>
    /// Stops at the end of input or once quitting fires; a quit command still prints the screen
    /// once before the loop ends.
    /// </summary>
    static void Main()
    {
        bool quit = false;
        Application.quitting += () => quit = true;
        Load();
        string line;
        while(!quit && (line = Console.ReadLine()) != null)
        {
            Run(line);
            Console.WriteLine(Screen());
        }
    }

    /// <summary>
    /// Engine.Clear first drops every object, coroutine and input of an earlier load, so each test
    /// starts from the same scene. The two assets outlive it, so their cooldowns are reset here.
    /// </summary>
    internal static void Load()
    {
        Engine.Clear();
        weapon.onCooldown = syringe.onCooldown = false;
        Item[] items = { weapon, syringe };
        Add<ItemReference>(new GameObject("ItemReference"), "items", items);

        GameObject itemPickupPrefab = Inactive("ItemPickup");
        itemPickupPrefab.AddComponent<NetworkObject>();
        itemPickupPrefab.AddComponent<ItemPickup>();
        itemPickupPrefab.AddComponent<Collider>();

        GameObject characterPrefab = Inactive("Character");
        characterPrefab.AddComponent<NetworkObject>();
        CharacterController characterController = characterPrefab.AddComponent<CharacterController>();
        // The camera is a child, so Instantiate clones it with each character and points that
        // character's cameraTransform at its own copy.
        GameObject characterCamera = new GameObject("Camera");
        characterCamera.transform.parent = characterPrefab.transform;
        characterCamera.transform.localPosition = new Vector3(0f, 0.25f, 0f);
        characterCamera.AddComponent<Camera>();
        characterCamera.AddComponent<AudioListener>();
        CharacterView characterView = Add<CharacterView>(characterPrefab, "cameraTransform", characterCamera.transform);
        Character character = Add<Character>(characterPrefab, "characterView", characterView);
        Add<CharacterMovement>(characterPrefab, "characterController", characterController);
        characterPrefab.AddComponent<CharacterTransform>();
        Add<CharacterAnimation>(characterPrefab, "animator", characterPrefab.AddComponent<Animator>(), "characterController", characterController);
        Add<Inventory>(characterPrefab, "character", character, "itemPickupPrefab", itemPickupPrefab, "items", items);

        GameObject playerPrefab = Inactive("Player");
        playerPrefab.AddComponent<NetworkObject>();
        Add<Player>(playerPrefab, "characterPrefab", characterPrefab);

        // This object is active, so NetworkManager's Awake runs inside AddComponent and sets
        // Singleton at once.
        GameObject networkManager = new GameObject("NetworkManager");
        Add<NetworkManager>(networkManager, "PlayerPrefab", playerPrefab);
        networkManager.AddComponent<UnityTransport>();

        // Screen names the connection canvas while it is active and the loaded canvas otherwise.
        connectionCanvas = new GameObject("ConnectionCanvas");
        codeText = Text("Code", connectionCanvas);
        GameObject loadedCanvas = Inactive("LoadedCanvas");
        healthText = Text("Health", loadedCanvas);
        connectionManager = Add<ConnectionManager>(new GameObject("ConnectionManager"),
            "connectionCanvas", connectionCanvas, "loadedCanvas", loadedCanvas, "codeText", codeText);
    }

    // Prefabs are inactive, so they never run; their clones are active.
    static GameObject Inactive(string name)
    {
        GameObject gameObject = new GameObject(name);
        gameObject.SetActive(false);
        return gameObject;
    }

    static TMP_Text Text(string name, GameObject canvas)
    {
        GameObject text = new GameObject(name);
        text.transform.parent = canvas.transform;
        return text.AddComponent<TMP_Text>();
    }

    // Adds a component and sets its serialised fields (name, value, ...), as Unity's loader does.
    static T Add<T>(GameObject gameObject, params object[] fields) where T : Component
    {
        // Fields come as name, value pairs. On an active object AddComponent has already run Awake
        // before they are set; on the inactive prefabs they are set before any clone wakes. A name
        // that is no field of T throws.
        T component = gameObject.AddComponent<T>();
        for(int i = 0; i < fields.Length; i += 2)
        {
            typeof(T).GetField((string)fields[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(component, fields[i + 1]);
        }
        return component;
    }

    /// <summary>
    /// Commands: host or join with an address, quit, connect, or a number of seconds followed by
    /// held key names and Axis=value pairs, such as "0.5 Vertical=1".
    /// </summary>
    internal static void Run(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if(words.Length == 0) return;

        switch(words[0])
        {
            // A missing address makes words[1] throw; one frame runs after the click.
            case "host":
            case "join":
                // A TMP input field ends its text with U+200B.
                codeText.text = words[1] + "\u200B";
                if(words[0] == "host") connectionManager.Host();
                else connectionManager.Join();
                Engine.Step();
                return;
            case "quit":
                connectionManager.Quit();
                return;
            case "connect":
                // Only a host adds clients; the new id is the count already connected, so the
                // first connect after host, with client 0 alone, gives 1.
                NetworkManager networkManager = NetworkManager.Singleton;
                if(!networkManager.IsServer) return;
                Object.Instantiate(networkManager.PlayerPrefab, Vector3.zero, Quaternion.identity).GetComponent<NetworkObject>()
                    .SpawnAsPlayerObject((ulong)networkManager.ConnectedClients.Count);
                Engine.Step();
                return;
        }

        foreach(string word in words.Skip(1))
        {
            string[] axis = word.Split('=');
            // Underscores stand for spaces, so Mouse_X sets the axis "Mouse X"; a word that names
            // no KeyCode throws.
            if(axis.Length == 2) Input.axes[axis[0].Replace('_', ' ')] = float.Parse(axis[1], CultureInfo.InvariantCulture);
            else Input.held.Add(Enum.Parse<KeyCode>(word));
        }
        // Seconds become 0.02 s frames, rounded: "1" gives 50, "0.1" gives 5. Keys stay held
        // through every frame, so the last Step copies them into heldLastFrame, and the same key
        // in the next command is no new press unless a command without it, such as "0.02", runs in
        // between.
        double frames = Math.Round(double.Parse(words[0], CultureInfo.InvariantCulture) / Time.deltaTime);
        for(int frame = 0; frame < frames; frame++)
        {
            Engine.Step();
        }
        Input.held.Clear();
        Input.axes.Clear();
    }

    /// <summary>
    /// Lists the active characters and item pickups in the order their objects were created.
    /// </summary>
    internal static string Screen()
    {
        string screen = $"{(connectionCanvas.activeSelf ? "connection" : "loaded")} canvas, Health {healthText.text}, cursor {Cursor.lockState}";
        foreach(Character character in Object.FindObjectsByType<Character>(FindObjectsSortMode.None))
        {
            Vector3 position = character.transform.position;
            screen += FormattableString.Invariant($"\ncharacter of client {character.OwnerClientId} at ({position.x:0.00}, {position.y:0.00}, {position.z:0.00}), yaw {character.transform.eulerAngles.y:0}, {character.GetComponent<Animator>().state}");
        }
        foreach(ItemPickup itemPickup in Object.FindObjectsByType<ItemPickup>(FindObjectsSortMode.None))
        {
            InventoryItem item = itemPickup.networkInventoryItem.Value.GetInventoryItem();
            screen += $"\nitem pickup: {item.item.name} x{item.amount}";
        }
        return screen;
    }
}
