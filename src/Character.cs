/*
 * Holds a player's health in a network variable that only the server writes, and shows it in a
 * scene text object named "Health". Any client can send damage through DamageServerRpc. The server
 * subtracts it; when health would reach zero, it credits the sending client's Player with an
 * elimination, starts the damaged owner's respawn coroutine and despawns this object. Health
 * changes reach the display through the OnValueChanged handler added at spawn, which updates text
 * only on the owner.
 */
using Unity.VisualScripting;
using UnityEngine;
using Unity.Netcode;
using TMPro;

public class Character : NetworkBehaviour
{
    [SerializeField] internal CharacterView characterView;
    [SerializeField] const float maxHealth = 100;
    NetworkVariable<float> health = new NetworkVariable<float>(maxHealth, 
    NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
    [SerializeField] TMP_Text healthDisplay;

    void Start()
    {
        // Takes the first text object named exactly "Health"; if none is found, healthDisplay
        // keeps its inspector value.
        TMP_Text[] texts = FindObjectsByType<TMP_Text>(FindObjectsSortMode.None);
        foreach (TMP_Text text in texts)
        {
            if(text.name != "Health") continue;
            healthDisplay = text;
            healthDisplay.text = maxHealth.ToString(); 
            break;
        }
    }

    public override void OnNetworkSpawn()
    {
        health.OnValueChanged += HealthChanged;
    }

    [ServerRpc(RequireOwnership = false)]
    internal void DamageServerRpc(float damage, ServerRpcParams serverRpcParams = default)
    {
        if(NetworkManager == null || !NetworkManager.IsListening) return;
        // Rejects NaN, infinite and negative amounts, so a call can never raise health.
        if(float.IsNaN(damage) || float.IsInfinity(damage) || damage < 0) return;

        // Example: with health 10, damage 10 gives 0 and takes the kill branch, while damage 9
        // falls through and leaves 1.
        if(IsServer && (health.Value - damage) <= 0)
        {
            health.Value = 0;

            // The sender id is the client that called this RPC, so the shooter is credited.
            ulong killerClientId = serverRpcParams.Receive.SenderClientId;

            if(NetworkManager.ConnectedClients[killerClientId].PlayerObject.TryGetComponent<Player>(out Player player))
            {
                player.eliminations.Value++;
            }

            ulong damagedClientId = OwnerClientId;

            if(NetworkManager.ConnectedClients[damagedClientId].PlayerObject.TryGetComponent<Player>(out Player damagedPlayer))
            {
                StartCoroutine(damagedPlayer.SpawnPlayer());
            }

            gameObject.GetComponent<NetworkObject>().Despawn();

            return;
        }

        health.Value -= damage;
    }

    void HealthChanged(float previous, float current)
    {
        if(!IsOwner) return;
        
        healthDisplay.text = current.ToString();
    }

    internal void Heal(float healing)
    {
        if((health.Value + healing) > maxHealth)
        {
            health.Value = maxHealth;
            return;
        }

        health.Value += healing;
    }
}
