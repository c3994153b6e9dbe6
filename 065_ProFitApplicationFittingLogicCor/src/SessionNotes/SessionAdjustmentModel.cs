/*
 * Holds one recorded fitting adjustment (feature, ear side, description, optional program and a
 * list of linked topic ids) as a change-notifying model that round-trips through Newtonsoft.Json.
 * Deserialization goes through the private parameterless constructor and the private setters
 * marked JsonProperty, and the two enums are written as names rather than numbers. Topics are
 * linked and unlinked through Associate and Unassociate, which raise a Topics change notification
 * only when the list actually changes. ToJournalString turns the adjustment into one readable
 * line, and IsIdenticalTo and IsEquivalentTo compare two adjustments at two levels of strictness.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;

#pragma warning disable CA1720 // Justification: Feature is clearly enough intended.

namespace ProFit.Application.FittingLogicCore.SessionNotes;

public class SessionAdjustmentModel : BaseNotifyPropertyChanged
{
    /// <summary>
    /// Backing list for Topics; it starts empty and holds each id at most once because Associate
    /// checks Contains before adding.
    /// </summary>
    private List<Guid> _topics = [ ];

    /// <summary>
    /// Lets Newtonsoft.Json create an instance without arguments and then fill the properties
    /// through their JsonProperty setters.
    /// </summary>
    [JsonConstructor]
    private SessionAdjustmentModel()
    {
    }

    /// <summary>
    /// The program arguments default to null and IsLinked to false, so an adjustment made without a
    /// program gets no program part in ToJournalString.
    /// </summary>
    public SessionAdjustmentModel(
        SessionNotesFeature feature,
        FittingSide side,
        string description,
        string descriptionNormalized,
        List<string> dormerex2Names,
        int? programIndex = default,
        string? programName = default,
        string? programNameNormalized = default,
        bool isLinked = false)
    {
        Feature = feature;
        Side = side;
        Description = description;
        DescriptionNormalized = descriptionNormalized;
        DORMEREX2Names = dormerex2Names;
        ProgramIndex = programIndex;
        ProgramName = programName;
        ProgramNameNormalized = programNameNormalized;
        IsLinked = isLinked;
    }

    [JsonProperty]
    [JsonConverter(typeof(StringEnumConverter))]
    public SessionNotesFeature Feature { get; private set; }

    [JsonProperty]
    public string Description { get; private set; }

    [JsonProperty]
    public string DescriptionNormalized { get; private set; }

    [JsonProperty]
    public int? ProgramIndex { get; private set; }

    [JsonProperty]
    public string? ProgramName { get; set; }

    [JsonProperty]
    public string? ProgramNameNormalized { get; private set; }

    [JsonProperty]
    public bool IsLinked { get; private set; }

    [JsonProperty]
    [JsonConverter(typeof(StringEnumConverter))]
    public FittingSide Side { get; private set; }

    [JsonProperty]
    public IReadOnlyList<Guid> Topics => _topics;

    [JsonProperty]
    public List<string> DORMEREX2Names { get; private set; }

    public void Associate(Guid topicId)
    {
        // A duplicate id is ignored and raises no notification.
        if (!_topics.Contains(topicId))
        {
            _topics.Add(topicId);
            OnPropertyChanged(nameof(Topics));
        }
    }

    public void Associate(SessionTopicModel topic) => Associate(topic.Id);

    public void Unassociate(SessionTopicModel topic)
    {
        // Remove returns false for an id not in the list, so unknown topics cause no change
        // notification.
        if (_topics.Remove(topic.Id))
        {
            OnPropertyChanged(nameof(Topics));
        }
    }
    
    /// <summary>
    /// Parts are joined with " | ": Description "Gain +2", ProgramIndex 1, ProgramName "P",
    /// IsLinked true and Side Left give "Gain +2 | &lt;program text&gt; 1: P &lt;linked text&gt; |
    /// &lt;left abbreviation&gt;". The program part depends only on ProgramIndex, so a null
    /// ProgramName leaves the text ending after the colon.
    /// </summary>
    public string ToJournalString()
    {
        var parts = new List<string>() { Description };
        if (ProgramIndex != null)
        {
            var programPart = new System.Text.StringBuilder(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.GLOBALTEXT_PROGRAM));
            programPart.Append(System.Globalization.CultureInfo.CurrentCulture, $" {ProgramIndex}: {ProgramName}");
            if (IsLinked)
            {
                programPart.Append(System.Globalization.CultureInfo.CurrentCulture, $" {UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.AlwaysLinkedIndicator)}");
            }

            parts.Add(programPart.ToString());
        }

        // Any side other than Left, Right or Binaural maps to an empty string, which the check
        // below leaves out of the line.
        var side = Side switch
        {
            FittingSide.Left => UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.GLOBALTEXT_LEFTABBREVIATION),
            FittingSide.Right => UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.GLOBALTEXT_RIGHTABBREVIATION),
            FittingSide.Binaural => UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.GLOBALTEXT_BOTHINITIAL),
            _ => string.Empty,
        };
        if (side != string.Empty)
        {
            parts.Add(side);
        }

        return string.Join(separator: " | ", values: parts);
    }

    /// <summary>
    /// Strict match on Feature, Description, ProgramIndex, ProgramName, IsLinked and Side; the
    /// normalized strings, DORMEREX2Names and Topics are not compared.
    /// </summary>
    public bool IsIdenticalTo(SessionAdjustmentModel adjustment) =>
        adjustment != null &&
        adjustment.Feature == Feature &&
        adjustment.Description == Description &&
        adjustment.ProgramIndex == ProgramIndex &&
        adjustment.ProgramName == ProgramName &&
        adjustment.IsLinked == IsLinked &&
        adjustment.Side == Side;

    /// <summary>
    /// Looser match on Feature, Description and ProgramIndex only, so adjustments differing in
    /// side, program name or link state still count as equivalent.
    /// </summary>
    public bool IsEquivalentTo(SessionAdjustmentModel adjustment) =>
        adjustment != null &&
        adjustment.Feature == Feature &&
        adjustment.Description == Description &&
        adjustment.ProgramIndex == ProgramIndex;
}
