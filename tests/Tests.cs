/*
 * Loads the example scene anew for each test, drives it with Example.Run commands, and checks the
 * result through the scene's objects and private fields read by reflection. Helpers such as Mine
 * and Other pick characters by ownership, and Slots hands back the inventory's own array, so tests
 * can edit it too. Parallel runs are turned off because the engine, input, cursor and the two item
 * assets are static and would be shared between tests.
 */
using System.Linq;
using System.Reflection;
using TMPro;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test loads the example's scene and drives it with the example's commands.
public class Tests
{
    /// <summary>
    /// xUnit constructs the class once per test, which is what makes the load happen per test.
    /// </summary>
    public Tests()
    {
        Example.Load();
    }

    static void Run(params string[] lines)
    {
        foreach(string line in lines)
        {
            Example.Run(line);
        }
    }

    static T[] All<T>() where T : Object => Object.FindObjectsByType<T>(FindObjectsSortMode.None);
    /// <summary>
    /// Reads a non-public instance field by name; a public or missing name leads to a
    /// NullReferenceException.
    /// </summary>
    static T Get<T>(object target, string field) => (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
    /// <summary>
    /// The host's character, as LocalClientId is 0; Single throws unless exactly one character is
    /// owned.
    /// </summary>
    static Character Mine => All<Character>().Single(character => character.IsOwner);
    /// <summary>
    /// Valid only after exactly one connect.
    /// </summary>
    static Character Other => All<Character>().Single(character => !character.IsOwner);
    static string State => Mine.GetComponent<Animator>().state;
    static float HealthOf(Character character) => Get<NetworkVariable<float>>(character, "health").Value;
    static string HealthText => All<TMP_Text>().Single(text => text.name == "Health").text;
    /// <summary>
    /// Returns the inventory's own array, so writes to its slots change the inventory.
    /// </summary>
    static InventoryItem[] Slots(Inventory inventory) => Get<InventoryItem[]>(inventory, "inventory");
    static InventoryItem[] MySlots => Slots(Mine.GetComponent<Inventory>());
    static NetworkInventoryItem Dropped => All<ItemPickup>().Single().networkInventoryItem.Value;
    static string Address => NetworkManager.Singleton.GetComponent<UnityTransport>().ConnectionData.Address;

    [Fact]
    public void HostSpawnsItsOwnCharacterAndShowsIt()
    {
        Run("host 127.0.0.1");

        Assert.Equal(0ul, All<Character>().Single().OwnerClientId);
        Assert.Equal("100", HealthText);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.Equal("127.0.0.1", Address);
    }

    [Fact]
    public void JoinStartsAClientAndASecondClickWithinFiveSecondsDoesNothing()
    {
        // 4.9 s is 245 frames, so the host click comes before five seconds have passed since the
        // join.
        Run("join 127.0.0.1", "4.9", "host 127.0.0.1");

        Assert.True(NetworkManager.Singleton.IsListening);
        Assert.False(NetworkManager.Singleton.IsServer);
        Assert.Equal("127.0.0.1", Address);
        Assert.Empty(All<Character>());
    }

    [Fact]
    public void QuitRaisesQuitting()
    {
        bool quitting = false;
        System.Action quit = () => quitting = true;
        Application.quitting += quit;
        Run("quit");
        Application.quitting -= quit;

        Assert.True(quitting);
    }

    [Fact]
    public void MoveRunsAndJumpFloatsUntilItLands()
    {
        Run("host 127.0.0.1", "1 Vertical=1");
        Assert.InRange(Mine.transform.position.z, 4f, 5f);
        Assert.Equal("Run", State);

        Run("0.3 Space");
        Assert.True(Mine.transform.position.y > 0f);
        Assert.Equal("Floating", State);

        Run("1");
        Assert.Equal(0f, Mine.transform.position.y);
        Assert.Equal("Idle", State);
    }

    [Fact]
    public void MouseTurnsTheCharacterAndPitchStopsAt80()
    {
        // Over 50 frames at Mouse X 1 the assertion puts yaw at 100 degrees, 2 per frame.
        Run("host 127.0.0.1", "1 Mouse_X=1 Mouse_Y=-1");

        Assert.Equal(100f, Mine.transform.eulerAngles.y, 3);
        Assert.Equal(80f, Mine.characterView.cameraTransform.localEulerAngles.x);
    }

    [Fact]
    public void OwnMovesReachTheServerAndOtherCharactersGlideToWhereTheyAreSent()
    {
        Run("host 127.0.0.1", "0.5 Vertical=1", "1");
        Assert.Equal(Mine.transform.position, Get<NetworkVariable<Vector3>>(Mine.GetComponent<CharacterTransform>(), "networkPosition").Value);

        Run("connect");
        // An RPC is a plain call here, made directly on the other client's character.
        Other.GetComponent<CharacterTransform>().TransmitPositionServerRpc(new Vector3(3f, 0f, 0f));
        Run("0.5");
        Assert.Equal(3f, Other.transform.position.x, 2);
    }

    [Fact]
    public void FireDamagesTheCharacterInTheLineOfFireAndKicksTheViewAndAKillCreditsTheShooterAndRespawnsTheVictim()
    {
        // The host first steps back along -z, so the character that connect spawns at the origin
        // stands ahead of it.
        Run("host 127.0.0.1", "0.15 Vertical=-1", "1", "connect", "0.1 Alpha1 Mouse0");
        Character victim = Other;
        Assert.Equal(90f, HealthOf(victim));
        Assert.True(Mine.characterView.cameraTransform.localEulerAngles.x < 0f);

        Run("9.5 Mouse0");
        Assert.DoesNotContain(victim, All<Character>());
        Assert.Equal(1, NetworkManager.Singleton.ConnectedClients[0].PlayerObject.GetComponent<Player>().eliminations.Value);
        Assert.Equal(1ul, Other.OwnerClientId);
        Assert.Equal(Vector3.zero, Other.transform.position);
        Assert.Equal(100f, HealthOf(Other));
    }

    [Fact]
    public void SyringeHealsWhenItsCooldownEndsButNeverPast100()
    {
        Run("host 127.0.0.1");
        Mine.DamageServerRpc(20f);
        Run("0.1 Alpha2 Mouse0");
        Assert.Equal("80", HealthText);

        Run("1");
        Assert.Equal("95", HealthText);

        Run("1.1 Mouse0");
        Assert.Equal("100", HealthText);
    }

    [Fact]
    public void DropPutsTheEquippedItemInFrontAndPickingItUpTakesItBack()
    {
        // The single empty frame between the two Q presses releases Q, so the second press counts
        // as a new one.
        Run("host 127.0.0.1", "0.1 Alpha2", "0.1 Q", "0.02", "0.1 Q");

        Assert.Equal((1, 3), (Dropped.itemId, Dropped.amount));
        Assert.Equal(new Vector3(0f, 0f, 1.5f), All<ItemPickup>().Single().transform.position);
        Assert.Null(MySlots[1]);

        Run("0.1 F");
        Assert.Empty(All<ItemPickup>());
        Assert.Same(Example.syringe, MySlots[1].item);
    }

    [Fact]
    public void APickupKeepsWhatTheInventoryCannotTake()
    {
        Run("host 127.0.0.1");
        InventoryItem[] slots = MySlots;
        // Edits go straight into the inventory's array: slot 1 gets 2 syringes and slot 2 a second
        // stack of 2, which Alpha3 and Q then drop; slot 2 is then given a weapon.
        slots[1].amount = 2;
        slots[2] = new InventoryItem(Example.syringe, 2);
        Run("0.1 Alpha3", "0.1 Q");
        slots[2] = new InventoryItem(Example.weapon, 1);

        // The pickup brings slot 1 from 2 to its maximum of 3, so one of the two syringes stays in
        // the pickup.
        Run("0.1 F");
        Assert.Equal(3, slots[1].amount);
        Assert.Equal(1, Dropped.amount);

        // With slot 1 full, the second pickup takes nothing and the amount stays 1.
        Run("0.02", "0.1 F");
        Assert.Equal(1, Dropped.amount);
    }

    [Fact]
    public void DamageIgnoresNaNInfiniteAndNegativeAmounts()
    {
        Run("host 127.0.0.1");
        Mine.DamageServerRpc(float.NaN);
        Mine.DamageServerRpc(float.PositiveInfinity);
        Mine.DamageServerRpc(-5f);

        Assert.Equal(100f, HealthOf(Mine));
    }

    [Fact]
    public void AnItemOnCooldownCanBeNeitherSwitchedNorDropped()
    {
        Run("host 127.0.0.1", "0.1 Alpha1 Mouse0", "0.1 Alpha2", "0.1 Q");
        Assert.Empty(All<ItemPickup>());

        Run("1", "0.1 Q");
        Assert.Equal(0, Dropped.itemId);
    }

    [Fact]
    public void AddItemFillsAStackPutsTheRestInTheNextFreeSlotAndReturnsWhatDoesNotFit()
    {
        // Added straight to a new active object rather than cloned from the character prefab, so
        // none of its serialised fields are set.
        Inventory inventory = new GameObject("Inventory").AddComponent<Inventory>();
        Assert.Null(inventory.AddItem(new InventoryItem(Example.syringe, 2)));
        Assert.Null(inventory.AddItem(new InventoryItem(Example.syringe, 2)));
        Assert.Null(inventory.AddItem(new InventoryItem(Example.weapon, 1)));
        // Syringes stack to 3: the first 2 go to slot 0, the second 2 fill it to 3 and put 1 in
        // slot 1, and the weapon takes slot 2.
        Assert.Equal(new[] { 3, 1, 1 }, Slots(inventory).Select(slot => slot.amount));

        // Slot 1 can take 2 more of the 3, so 1 comes back.
        Assert.Equal(1, inventory.AddItem(new InventoryItem(Example.syringe, 3)).amount);
        Assert.Equal(3, Slots(inventory)[1].amount);
    }
}
