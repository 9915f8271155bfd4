namespace PeldaRia.AR.Objects
{
    // The male rider model on the route: the female rider's renderer with the male body and its kit.
    public class RiderRendererMale : RiderRendererFemale
    {
        protected override string Body => "male";
    }
}
