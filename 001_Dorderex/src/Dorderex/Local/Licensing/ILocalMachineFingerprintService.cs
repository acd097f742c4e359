/*
 * Supplies a string that identifies the current machine.
 */
namespace Dorderex.Local.Licensing;

public interface ILocalMachineFingerprintService
{
    string GetFingerprint();
}
