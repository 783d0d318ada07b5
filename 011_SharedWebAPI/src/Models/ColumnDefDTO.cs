/*
 * Carries one grid column's display definition as a flat, settable object: name, type, hint,
 * captions, which grid kinds it appears in, alignment, width, sizing and visibility. FromColumnDef
 * builds one by copying each of the eleven properties from a ColumnDef. A DTO made any other way
 * keeps the field defaults, including the combined GridType. Setters store values as given without
 * validation, so strings may be null and the floats may hold any value.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Seldevel.Model;

namespace SharedWebAPI.Models
{
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class ColumnDefDTO
    {
        private string name;
        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

        private string type;
        public string Type
        {
            get
            {
                return this.type;
            }
            set
            {
                this.type = value;
            }
        }


        private string hint;
        public string Hint
        {
            get
            {
                return this.hint;
            }
            set
            {
                this.hint = value;
            }
        }

        private string caption;
        public string Caption
        {
            get
            {
                return this.caption;
            }
            set
            {
                this.caption = value;
            }
        }

        private string menuCaption;
        public string MenuCaption
        {
            get
            {
                return this.menuCaption;
            }
            set
            {
                this.menuCaption = value;
            }
        }

        /// <summary>
        /// The default joins two GridType values with bitwise OR, so a column made without
        /// FromColumnDef is marked for both SingleTarget and Summary grids. FromColumnDef replaces
        /// this default with the source column's value.
        /// </summary>
        private GridType gridType = GridType.SingleTarget | GridType.Summary;
        public GridType GridType
        {
            get
            {
                return this.gridType;
            }
            set
            {
                this.gridType = value;
            }
        }

        /// <summary>
        /// Align has no explicit default, so an unset column gets the ColumnAlignment member whose
        /// value is 0.
        /// </summary>
        private ColumnAlignment align;
        public ColumnAlignment Align
        {
            get
            {
                return this.align;
            }
            set
            {
                this.align = value;
            }
        }

        private bool canChangeVisible;
        public bool CanChangeVisible
        {
            get
            {
                return this.canChangeVisible;
            }
            set
            {
                this.canChangeVisible = value;
            }
        }

        private float sizeAbility;
        public float SizeAbility
        {
            get
            {
                return this.sizeAbility;
            }
            set
            {
                this.sizeAbility = value;
            }
        }

        private bool visible;
        public bool Visible
        {
            get
            {
                return this.visible;
            }
            set
            {
                this.visible = value;
            }
        }

        private float width;
        public float Width
        {
            get
            {
                return this.width;
            }
            set
            {
                this.width = value;
            }
        }

        /// <summary>
        /// Builds a new DTO in one object initializer that sets each of its eleven properties from
        /// the matching ColumnDef member, then returns it. inDef must not be null, or the first
        /// member read throws NullReferenceException before any DTO is returned. Properties added
        /// to this class later need a line here, or they keep their field defaults.
        /// </summary>
        public static ColumnDefDTO FromColumnDef(ColumnDef inDef)
        {
            ColumnDefDTO dto = new ColumnDefDTO {
                                                    Align = inDef.Align,
                                                    Caption = inDef.Caption,
                                                    Hint = inDef.Hint,
                                                    Name = inDef.Name,
                                                    Type = inDef.Type,
                                                    Visible = inDef.Visible,
                                                    Width = inDef.Width,
                                                    GridType = inDef.GridType,
                                                    MenuCaption = inDef.MenuCaption,
                                                    SizeAbility = inDef.SizeAbility,
                                                    CanChangeVisible = inDef.CanChangeVisible
            };

            return dto;
        }
    }
}
