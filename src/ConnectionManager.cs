/*
 * Starts the game as client or host from UI buttons, using the code text as the transport address
 * on port 7777. It then hides the connection menu, locks the cursor and shows the in-game canvas.
 * A shared 5 second cooldown ignores repeated presses of Join or Host.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using Unity.VisualScripting;
using UnityEngine;

public class ConnectionManager : MonoBehaviour
{
    [SerializeField] GameObject connectionCanvas;
    [SerializeField] TMP_Text codeDisplay;
    [SerializeField] GameObject loadedCanvas;
    [SerializeField] TMP_Text errorDisplay;
    [SerializeField] TMP_Text codeText;
    bool onCooldown;

    public void Join()
    {
        if(onCooldown) return;
        StartCoroutine(Cooldown());

        // Drops the last character of the text before using the rest as the address. An empty text
        // makes Substring throw.
        NetworkManager.Singleton.GetComponent<UnityTransport>().SetConnectionData(codeText.text.Substring(0, codeText.text.Length-1), 7777, "0.0.0.0");
        NetworkManager.Singleton.StartClient();

        connectionCanvas.SetActive(false);
        Cursor.lockState = CursorLockMode.Locked;
        loadedCanvas.SetActive(true);
    }

    public void Host()
    {
        if(onCooldown) return;
        StartCoroutine(Cooldown());

        Debug.Log(codeText.text.Length);

        NetworkManager.Singleton.GetComponent<UnityTransport>().SetConnectionData(codeText.text.Substring(0, codeText.text.Length-1), 7777, "0.0.0.0");
        NetworkManager.Singleton.StartHost();


        connectionCanvas.SetActive(false);
        Cursor.lockState = CursorLockMode.Locked;
        loadedCanvas.SetActive(true);
    }

    public void Quit()
    {
        Application.Quit();
    }

    IEnumerator Cooldown()
    {
        // The flag is shared by Join and Host, so pressing either blocks both.
        onCooldown = true;
        yield return new WaitForSeconds(5f);
        onCooldown = false;
    }
}
