/*
 * Abstract base for grid details shared by summary and target grids. It holds a configuration ID,
 * a list type, a display snapshot kept as JSON text, and whether the grid is editable. Serializers
 * reach the concrete SummaryDetailsDTO or TargetDetailsDTO through the attributes on the class, so
 * a payload must identify its subclass.
 */
using MessagePack;
using Newtonsoft.Json;
using NJsonSchema.Converters;
using SharedWebAPI.Services;
using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Runtime.Serialization;

namespace SharedWebAPI.Models
{
    /// <summary>
    /// In JSON, a "Type" discriminator property selects the subclass. In MessagePack, Union tag 0
    /// selects SummaryDetailsDTO and tag 1 selects TargetDetailsDTO. A new subclass needs
    /// KnownType, Union and converter support, and existing tags must keep their numbers.
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    [JsonConverter(typeof(JsonInheritanceConverter), "Type")]
    [KnownType(typeof(TargetDetailsDTO))]
    [KnownType(typeof(SummaryDetailsDTO))]
	[Union(0, typeof(SummaryDetailsDTO))]
	[Union(1, typeof(TargetDetailsDTO))]
	public abstract class GridDetailsDTO
    {
        public GridDetailsDTO()
        {
        }

        private string configurationID;
        public string ConfigurationID
        {
            get
            {
                return configurationID;
            }
            set
            {
                configurationID = value;
            }
        }

        private ListType listType;
        public ListType ListType
        {
            get
            {
                return listType;
            }
            set
            {
                listType = value;
            }
        }

        private string displaySnapshotJson;
        public string DisplaySnapshotJson
        {
            get
            {
                return displaySnapshotJson;
            }
            set
            {
                displaySnapshotJson = value;
            }
        }

        private bool editable;
        public bool Editable
        {
            get
            {
                return editable;
            }
            set
            {
                editable = value;
            }
        }
    }
}
