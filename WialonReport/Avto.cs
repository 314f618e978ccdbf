/*
 * Value type grouping a name, a day count, a flag and two time values.
 */
namespace WialonReport
{
    struct Avto
    {
        public string name;
        public int countDays;
        public bool avtoMagazin;
        public double time;
        public double timeInLine;
    }
}
