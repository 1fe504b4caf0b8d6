/*
 * Extension and static helpers read choices and chosen elements from the rules workspace, and load
 * character portraits and images. Portrait first tries the user's stored portrait path and then a
 * default built from the class or race name. GetImage tries an application resource, then a
 * site-of-origin file, then a generic portrait. Update overloads and LoadD20Char are thin
 * conveniences over the builder.
 */
using D20RulesEngine;
using DataBinding;
using System;
using System.Windows.Media.Imaging;

namespace RulesEngineCommon
{
    static public class RulesEngineValueHelpers
    {
        public static unsafe RulesElement* GetChoiceElementByName(this ICharacterBuilderState builder, D20Type* type, string choiceName)
        {
            M_D20Choice firstChoice = null;
            // Only the first choice of this type is searched; later choices of the same type are
            // never examined.
            if (null != (firstChoice = builder.Workspace.IterateCharChoices(firstChoice, type)))
            {
                for (uint i = 0; i < firstChoice.choice_count; ++i)
                {
                    RulesElement* element = firstChoice.ChoiceElement(i);
                    var name = builder.Workspace.RulesElementName(element);
                    // Names are matched case-insensitively with the invariant culture; no match
                    // returns null.
                    if (String.Equals(name, choiceName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return element;
                    }
                }
            }
            return null;
        }

        public static void Update(this ICharacterBuilderState builder, bool quickUpdate)
        {
            builder.Update(quickUpdate, false);
        }
        public static void Update(this ICharacterBuilderState builder)
        {
            builder.Update(false, false);
        }
        public static string CleanNameString(string name)
        {
            // Replaces commas with underscores so names fit the portrait file naming, e.g. "a,b"
            // becomes "a_b".
            return name.Replace(',', '_');
        }

        public static string GetDefaultPortraitName(string racename, string classname)
        {
            // Class takes priority over race: class "Wizard" gives portrait\ClassPortWizard.png.
            // Null for both gives null.
            if (classname != null)
            {
                return @"portrait\ClassPort" + CleanNameString(classname) + ".png";
            }
            if (racename != null)
            {
                return @"portrait\RacePort" + CleanNameString(racename) + ".png";
            }
            return null;
        }

        public static BitmapImage Portrait(this ICharacterBuilderState builder)
        {
            try
            {
                string fileName = builder.Workspace.GetTextString("Character Portrait");

                BitmapImage uriSource = new BitmapImage();

                uriSource = ImageHelpers.ImageFromUri(fileName);
                if (uriSource != null) return uriSource;

                var raceName = builder.CharacterData.CharacterInfo.Race;
                var classNames = builder.CharacterData.CharacterInfo.Class;

                fileName = GetDefaultPortraitName(raceName, classNames);

                // Passes false so no generic image is used here. Any exception in this method is
                // swallowed and gives null.
                uriSource = GetImage(fileName, false);
                if (uriSource != null) return uriSource;
            }
            catch { }
            return null;
        }

        public static BitmapImage GetImage(string name, bool useGeneric)
        {
            Uri uri;
            if (!String.IsNullOrEmpty(name))
            {
                // A name with no '.' is treated as a bitmap and gets ".bmp" appended.
                if (name.IndexOf('.') == -1)
                {
                    // no suffix, assume a bitmap
                    uri = new Uri("pack://application:,,,/images/" + name + ".bmp", UriKind.RelativeOrAbsolute);
                }
                else
                {
                    uri = new Uri("pack://application:,,,/images/" + name, UriKind.RelativeOrAbsolute);
                }
            }
            else if (useGeneric)
            {
                uri = new Uri(@"pack://application:,,,/images/portrait/generic.png", UriKind.RelativeOrAbsolute);
            }
            else 
            {
                return null;
            }

            try
            {
                return new BitmapImage(uri);
            }
            catch (Exception) { }

            try
            {
                // Second attempt: the same relative name under site-of-origin, for images kept
                // beside the application instead of embedded in it.
                uri = new Uri("pack://siteoforigin:,,,/images/" + name + (name.IndexOf('.') == -1 ? ".bmp" : ""), UriKind.RelativeOrAbsolute);
                return new BitmapImage(uri);
            }
            catch { }

            // The last fallback is not inside a try, so a failure here reaches the caller.
            uri = new Uri(@"pack://application:,,,/images/portrait/generic.png", UriKind.RelativeOrAbsolute);
            return new BitmapImage(uri);
        }

        public static D20Char LoadD20Char(this ICharacterBuilderState builder, LocalFileInfo fileInfo)
        {
            var character = new D20Char() { FileInfo = fileInfo, Owner = builder };
            // A character whose load did not succeed is discarded and null is returned.
            if (!character.LoadSucceeded)
            {
                return null;
            }

            return character;
        }
        public static unsafe string GetChoiceStringValue(this D20Workspace ws, D20Type* choiceType)
        {
            var ele = ws.GetChosenElement(choiceType);
            if (ele != null)
            {
                return ws.RulesElementName(ele);
            }
            return null;
        }

        public static unsafe string GetTypeStringValue(this D20Workspace ws, D20Type* choiceType)
        {
            // Uses the first character element of the type, converted to its rules element; null
            // when none exists.
            var ele = ws.CharToRulesElement(ws.IterateCharElements(null, choiceType));
            if(ele != null)
            {
                return ws.RulesElementName(ele);
            }
            return null;
        }

        public static unsafe RulesElement* GetChosenElement(this D20Workspace ws, D20Type* choiceType)
        {
            M_D20Choice rc;
            // Like GetChoiceElementByName, this looks only at the first choice of the type.
            if ((rc = ws.IterateCharChoices(null, choiceType)) != null)
            {
                return rc.ChosenElement();
            }
            return null;
        }
    }
}
