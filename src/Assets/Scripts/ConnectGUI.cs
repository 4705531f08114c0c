using UnityEngine;

public class ConnectGUI : MonoBehaviour
{   
    private void Start()
    {
        Nav.instance.SetCurrentSection(Nav.Section.Connect);

         // Get component of ServerConnection object
        GameObject serverConnectObj = GameObject.Find("ServerConnection");
        ServerConnect serverConnectScript = (ServerConnect)serverConnectObj.GetComponent("ServerConnect");      
    }

    // Update is called once per frame
    void Update()
    {
    
    }
}
