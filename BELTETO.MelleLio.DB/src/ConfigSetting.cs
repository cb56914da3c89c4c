namespace BELTETO.MelleLio.DB
{
}
