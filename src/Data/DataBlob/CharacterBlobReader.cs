/*
 * Decodes a character blob into skill lists. Read calls ReadEntries twice with one shared offset,
 * so the sub-skill list starts right after the last main-skill pair. If either list fails, Read
 * returns null or throws InvalidDataException, depending on throwOnError.
 */
using System;
using System.Collections.Generic;
using System.IO;
using uneX.Hurricane.Attributes;

namespace Ixsarix.Pegasus.Data.DataBlob
{
    [DefaultImplementationIs(Type = typeof(CharacterBlobReader), InstanceType = InstanceType.SingleInstance)]
    public interface ICharacterBlobReader
    {
        CharacterBlobInformation Read(byte[] data, bool throwOnError);
    }

    /// <summary>
    /// Layout, little-endian Int32: main-skill count, that many (index, level) pairs, sub-skill
    /// count, that many pairs.
    /// </summary>
    public class CharacterBlobReader : ICharacterBlobReader
    {
        public CharacterBlobInformation Read(byte[] data, bool throwOnError)
        {
            var offset = 0;
            var skills = ReadEntries(data, ref offset);
            // The sub-skill list is read only after the main list succeeded, because only then
            // does the offset point at the next count.
            var subSkills = skills == null ? null : ReadEntries(data, ref offset);
            if (subSkills == null)
            {
                if (throwOnError)
                {
                    throw new InvalidDataException("The character blob can't be read.");
                }
                return null;
            }

            return new CharacterBlobInformation
            {
                Skills = new CharacterSkills { Skills = skills },
                SubSkills = new CharacterSubSkills { SubSkills = subSkills }
            };
        }

        private static List<CharacterSkillEntry> ReadEntries(byte[] data, ref int offset)
        {
            // Null data and fewer than four bytes left for the count both fail here rather than
            // throwing.
            if (data == null || data.Length < offset + 4)
            {
                return null;
            }

            var count = BitConverter.ToInt32(data, offset);
            offset += 4;
            // Dividing the bytes left instead of multiplying count by 8 avoids overflow; e.g. 20
            // bytes after the count allow at most 2 pairs.
            if (count < 0 || (data.Length - offset) / 8 < count)
            {
                return null;
            }

            var entries = new List<CharacterSkillEntry>();
            for (var i = 0; i < count; i++, offset += 8)
            {
                entries.Add(new CharacterSkillEntry { Index = BitConverter.ToInt32(data, offset), Level = BitConverter.ToInt32(data, offset + 4) });
            }
            return entries;
        }
    }
}
