using Common.SimulationManager;
using UnityEngine;
using UnityEngine.UI;

namespace Common.Scripts
{
    public class CanvasScript : MonoBehaviour
    {
        [SerializeField]
        private MonoBehaviour SimulationController;
        
        private ISimulationManager simulationManager;
        
        private Text message;

        // Start is called before the first frame update
        void Start()
        {
            // SimulationController must hold a component implementing ISimulationManager;
            // otherwise the cast yields null and Update throws every frame.
            simulationManager = SimulationController as ISimulationManager;

            message = gameObject.GetComponent<Text>();
        }

        // Update is called once per frame
        void Update()
        {
            message.text = simulationManager.errorMessageCanvas;
        }
    }
}
