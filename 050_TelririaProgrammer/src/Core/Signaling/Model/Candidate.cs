/*
 * Candidate message with type, id, a numeric label and the candidate text. ToString prints all
 * four in one bracketed line.
 */
using System.Text.Json.Serialization;

namespace Telriria.Programmer.Core.Signaling.Model;

internal class Candidate
{
    public string type { get; set; }

    public int label { get; set; }

    public string id { get; set; }

    public string candidate { get; set; }

    public override string ToString()
    {
        return $"[type {type}, id {id}, label {label}, candidate {candidate}]";
    }

    [JsonConstructor]
    public Candidate()
    {
    }
}
