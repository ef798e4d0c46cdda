/*
 * Holds the generation form data as one struct field on a component that is created lazily.
 * Instance creates a GameObject named "ModelGenerate" on first access, and Init replaces the data
 * with an empty struct. GenerateInformation is a value type, so readers get copies. Changes made
 * through its setters stick only once the copy is assigned back to CurrentGenerateInformation.
 */
using UnityEngine;


public class ModelGenerate : AbstractModel {
    protected static ModelGenerate _instance;
    
    public GenerateInformation CurrentGenerateInformation;

    public static ModelGenerate Instance {
        get {
            if (_instance == null) {
                GameObject tempGameObject = new GameObject("ModelGenerate");
                _instance = tempGameObject.AddComponent<ModelGenerate>();
            }

            return _instance;
        }
    }

    public void Init() {
        CurrentGenerateInformation = new GenerateInformation();
    }

    public struct GenerateInformation {
        public string Title;
        public string Message;
        public string Recipients;
        public string Sender;

        public string AssemblyName;

        public GenerateInformation(string title = null, string message = null, string recipients = null, string sender = null, string assemblyName = null) {
            this.Title = title;
            this.Message = message;
            this.Recipients = recipients;
            this.Sender = sender;
            this.AssemblyName = assemblyName;
        }

        /// <summary>
        /// Leaves AssemblyName untouched; like SetAssemblyName it changes only the struct copy it
        /// is called on.
        /// </summary>
        public void SetMailData(string title, string message, string recipients, string sender) {
            Title = title;
            Message = message;
            Recipients = recipients;
            Sender = sender;
        }

        public void SetAssemblyName(string assemblyName) {
            AssemblyName = assemblyName;
        }
    }
}
