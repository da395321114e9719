/*
 * Four EVRENO modes: training, examination, segmented examination, and training examination.
 */
namespace Drone
{
    public enum EVRENOMode
    {
        Training,
        Examination,
        SegmentedExamination,
        TrainingExamination
    }
}
