/*
 * Builds random names for male humans, female humans and settlements from word pieces that init
 * loads into the three setups. Each name is a random start piece, then a middle piece added with
 * the setup's MiddleChance, then a random end piece. Pieces are joined so that a letter shared at
 * the seam appears once, and the first letter is capitalised. init must run before any generate
 * call, because the setups' arrays start out null.
 */
using System;
using MeldeMex;

namespace DawnOfMan
{
    public class NameGenerator : Singleton<NameGenerator>
    {
        public class NameSetup
        {
            public String[] Start;
            public String[] Middle;
            public String[] End;
            public float MiddleChance;
        };

        public class NameSetups
        {
            public NameSetup Male = new NameSetup();
            public NameSetup Female = new NameSetup();
            public NameSetup Settlement = new NameSetup();
        }

        NameSetups mNameSetups = new NameSetups();

        public void init(String namesPath)
        {
            Deserializer.deserializePath(namesPath, mNameSetups);
        }

        public String generate(Gender gender)
        {
            if (gender == Gender.Male)
            {
                return generate(mNameSetups.Male);
            }
            else if (gender == Gender.Female)
            {
                return generate(mNameSetups.Female);
            }
            else
            {
                // Genders other than Male and Female get this fixed text rather than an exception.
                return "InvalidGender";
            }
        }

        public String generateSettlement()
        {
            return generate(mNameSetups.Settlement);
        }

        String generate(NameSetup setup)
        {
            RandomGenerator random = RandomGenerator.Instance;
            String name = setup.Start[random.range(0, setup.Start.Length)];

            if (random.randomBool(setup.MiddleChance))
            {
                name = concatenate(name, setup.Middle[random.range(0, setup.Middle.Length)]);
            }

            name = concatenate(name, setup.End[random.range(0, setup.End.Length)]);

            name = Char.ToUpper(name[0]) + name.Substring(1);

            return name;
        }

        String concatenate(String a, String b)
        {
            // Example: joining "Ann" and "na" gives "Anna", not "Annna". The comparison is
            // case-sensitive, and both strings must be non-empty.
            if (a[a.Length - 1] == b[0])
            {
                return a + b.Substring(1);
            }
            else
            {
                return a + b;
            }
        }
    }
}
