// Helpers of the player, new player, manual and publication pages' tests: a model file that refers to a file beside it.
using System;
using System.IO;
using System.Text;
using System.Text.Json.Nodes;
using UnityEngine;

namespace Program.Tests {
    public static partial class Play {
        static string SeedFile(string name) => Path.Combine(EngineHost.RepoRoot, "stubs", "Backend", "seed", "files", name);

        // The sample cube as a user's model file in a folder of its own (its Assembly.xml beside it), with an image it names (texture)
        // kept in another folder: the file its conversion misses. Returns the model's path; the image is at Path.Combine(PersistentDataPath, texture).
        public static string ModelReferringToAnImage(string name, string texture) {
            byte[] glb = File.ReadAllBytes(SeedFile("cube.glb"));
            // A GLB file has a 12-byte header, then the JSON chunk's length at byte 12 and its
            // type at byte 16. Its JSON text starts at byte 20.
            int length = BitConverter.ToInt32(glb, 12);
            var json = JsonNode.Parse(Encoding.UTF8.GetString(glb, 20, length)).AsObject();
            json["images"] = new JsonArray(new JsonObject { ["uri"] = texture });
            json["textures"] = new JsonArray(new JsonObject { ["source"] = 0 });
            string chunk = json.ToJsonString();
            // Chunks must be 4-byte aligned, so the JSON is padded with spaces. For example, 1001
            // characters become 1004.
            byte[] text = Encoding.UTF8.GetBytes(chunk.PadRight((chunk.Length + 3) / 4 * 4));
            string folder = Path.Combine(EngineHost.PersistentDataPath, "model");
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            using (var w = new BinaryWriter(File.Create(path))) {
                // Magic and version are copied unchanged.
                w.Write(glb, 0, 8);
                // The total length is 12 + 8 + the new JSON + everything after the old JSON. For
                // example, a 2000-byte file with an 800-byte JSON and a 900-byte new one gives
                // 2100.
                w.Write(glb.Length - 20 - length + 20 + text.Length);
                w.Write(text.Length);
                // The chunk type is kept from the source file.
                w.Write(glb, 16, 4);
                w.Write(text);
                // The binary chunk, with its own header, is copied as it was. Its offsets are
                // relative to the chunk, so they stay valid.
                w.Write(glb, 20 + length, glb.Length - 20 - length);
            }
            File.Copy(SeedFile("Assembly.xml"), Path.Combine(folder, "Assembly.xml"));
            // The image goes beside neither the model nor its Assembly.xml. That way the
            // conversion cannot find it.
            File.Copy(SeedFile("thumbnail.png"), Path.Combine(EngineHost.PersistentDataPath, texture));
            return path;
        }
    }
}
