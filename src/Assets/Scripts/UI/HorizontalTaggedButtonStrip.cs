using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

// custom horizontal button strip that allows tagging of strip items and then
// querying them when needed.
//
// useful for loading lots of buttons/choices dynamically; try not to
// intermingle this management style with the HorizontalButtonStrip class,
// as they manage their buttons in very different ways.
public class HorizontalTaggedButtonStrip<ButtonTagType> : MMHorizontalNavBar
{
    protected class CustomPushButton<TagType> : PushButton
    {
        // change delegate stuff
        public enum ChangeType : int
        {
            Title,
            Visible,
            Icon,
            IconHover,
        }

        public delegate void OnCustomPushButtonChange( CustomPushButton<TagType> sender,
                                                       ChangeType changeType );

        public event OnCustomPushButtonChange CustomPushButtonChangeHandler;
        
        // accessors
        // keep base title up to date, still used for rendering in custom DoGUI() methods somewhere in the chain
        // but refresh layout if changed ourselves to keep container button bounds updated.
        public override string Title
        {
            get
            {
                return base.Title;
            }

            set
            {
                string oldTitle = base.Title;
                base.Title = value;
                if ( oldTitle != this.title )
                {
                    if ( this.CustomPushButtonChangeHandler != null )
                    {
                        this.CustomPushButtonChangeHandler( this, ChangeType.Title );
                    }
                }
            }
        }


        public override bool Visible
        {
            get
            {
                return base.Visible;
            }

            set
            {
                bool oldVisible = base.Visible;
                base.Visible = value;
                if ( oldVisible != this.visible )
                {
                    if ( this.CustomPushButtonChangeHandler != null )
                    {
                        this.CustomPushButtonChangeHandler( this, ChangeType.Visible );
                    }
                }
            }
        }


        public override Texture Icon
        {
            get
            {
                return base.Icon;
            }

            set
            {
                base.Icon = value;

                if ( this.CustomPushButtonChangeHandler != null )
                {
                    this.CustomPushButtonChangeHandler( this, ChangeType.Icon );
                }
            }
        }


        public override Texture IconHover
        {
            get
            {
                return base.IconHover;
            }

            set
            {
                base.IconHover = value;

                if ( this.CustomPushButtonChangeHandler != null )
                {
                    this.CustomPushButtonChangeHandler( this, ChangeType.IconHover );
                }
            }
        }


        public int Index
        {
            get
            {
                return index;
            }
            set
            {
                index = value;
            }
        }

        public HorizontalTaggedButtonStrip<TagType> Owner
        {
            get
            {
                return owner;
            }
            set
            {
                owner = value;
            }
        }

        public TagType Tag
        {
            get
            {
                return customTag;
            }
            set
            {
                customTag = value;
            }
        }


        // member variables
        protected HorizontalTaggedButtonStrip<TagType> owner; // immediate parent, verify ourselves before calling back to it

        protected TagType customTag;

        protected int index = -1; // unverified (out of date) index into owner's buttons array


        public CustomPushButton( int _index,
                                 HorizontalTaggedButtonStrip<TagType> _owner,
                                 TagType _tag )
        {
            index = _index;
            owner = _owner;
            customTag = _tag;
        }
    } // end CustomPushButton class


    public HorizontalTaggedButtonStrip()
    {
        fillFrame = false;
    }


    public PushButton AddButton( string title,
                                 ButtonTagType tag )
    {
        CustomPushButton<ButtonTagType> customButton = null;
        if ( this.buttonByTagDictionary.TryGetValue( tag,
                                                 out customButton ) == false )
        {
            customButton = new CustomPushButton<ButtonTagType>( buttons.Count,
                                             this,
                                             tag );
            customButton.Title = title;
            SetButtonUp( customButton );
            customButton.CustomPushButtonChangeHandler += new CustomPushButton<ButtonTagType>.OnCustomPushButtonChange( OnCustomPushButtonChange );

            buttons.Add( customButton );
            this.buttonByTagDictionary.Add( tag,
                                        customButton );
            needsLayout = true;
        }
        else
        {
            // button already exists with this tag, oughta rename the tag or back out.
            customButton = null;
        }

        return customButton;
    }


    // listen to our buttons so that we can refresh our layout if
    // we must
    protected void OnCustomPushButtonChange( CustomPushButton<ButtonTagType> sender,
                                                    CustomPushButton<ButtonTagType>.ChangeType changeType )
    {
        needsLayout = true;
    }


    // we're interested in watching the buttons closely, making sure our
    // state matches theirs; that being whether or not any should be 'selected' vs
    // 'deselected'.
    //
    // atm, button activation is one-way; you must specify deactivation via code
    protected override void OnButtonClicked( int buttonIndex )
    {
        // enact our 'active' HorizontalButtonStrip
        state = State.Active;
    }


    public PushButton LastClickedButton
    {
        get
        {
            PushButton button = null;

            if ( lastClickedButtonIndex >= 0 )
            {
                button = buttons[ lastClickedButtonIndex ];
            }

            return button;
        }

        private set
        {
        }
    }


    public ButtonTagType LastClickedButtonTag
    {
        get
        {
            ButtonTagType tag = default(ButtonTagType);

            if ( lastClickedButtonIndex >= 0 )
            {
                CustomPushButton<ButtonTagType> button = (CustomPushButton<ButtonTagType>)buttons[ lastClickedButtonIndex ];

                tag = button.Tag;
            }

            return tag;
        }

        private set
        {
        }
    }


    public PushButton GetButton( ButtonTagType tag )
    {
        CustomPushButton<ButtonTagType> button = null;
        this.buttonByTagDictionary.TryGetValue( tag,
                                            out button );
        return button;
    }



    protected Dictionary<ButtonTagType, CustomPushButton<ButtonTagType>> buttonByTagDictionary = new Dictionary<ButtonTagType, CustomPushButton<ButtonTagType>>();

} // end HorizontalTaggedButtonStrip CLASS
