namespace Questland
{
    /// <summary>
    /// What the world panel asks of the app review state: may the rate-app popup show, and the
    /// purchase step reached in this session.
    /// </summary>
    public interface IAppReview
    {
        bool IsAbleToBeDisplayed();

        void SetPaymentStatus(int value);
    }
}
